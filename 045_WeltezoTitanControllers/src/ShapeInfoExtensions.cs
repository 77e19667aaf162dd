namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Weltezo.Acw.Titan.Shapes;
    using Weltezo.Titan.PixelMapper.Info.Shapes;

    /// <summary>
    /// Extensions methods for the <see cref="AcwShapeEffectInformation"/>.
    /// </summary>
    public static class ShapeInfoExtensions
    {
        /// <summary>
        /// Gets the fixture ids for the specified shape info object.
        /// </summary>
        /// <param name="shapeInfo">
        /// The shape info object representing the shape being interrogated.
        /// </param>
        /// <returns>
        /// The re-enumerable fixture ids assigned to the shape, otherwise an empty collection
        /// if it does not apply.
        /// </returns>
        public static IEnumerable<int> GetFixtureIds(this AcwShapeEffectInformation shapeInfo)
        {
            // Shapes without fixture support report no fixtures instead of throwing.
            return GetPropertyOrDefault(shapeInfo, info => info.FixtureIds);
        }

        /// <summary>
        /// Gets the group ids for the specified shape info object.
        /// </summary>
        /// <param name="shapeInfo">
        /// The shape info object representing the shape being interrogated.
        /// </param>
        /// <returns>
        /// The re-enumerable group ids assigned to the shape, otherwise an empty collection
        /// if it does not apply.
        /// </returns>
        public static IEnumerable<int> GetGroupIds(this AcwShapeEffectInformation shapeInfo)
        {
            return GetPropertyOrDefault(shapeInfo, info => info.GroupIds);
        }

        /// <summary>
        /// Gets the group fixture ids for the specified shape info object.
        /// </summary>
        /// <param name="shapeInfo">
        /// The shape info object representing the shape being interrogated.
        /// </param>
        /// <returns>
        /// The re-enumerable group fixture ids assigned to the shape, otherwise an empty collection
        /// if it does not apply.
        /// </returns>
        public static IEnumerable<int> GetGroupedFixtures(this AcwShapeEffectInformation shapeInfo)
        {
            // Except yields a distinct set difference and runs lazily, so each enumeration reads
            // the lists as they are then. For example, fixtures {1, 2, 2, 3} with non-group {2}
            // give {1, 3}.
            return GetPropertyOrDefault(shapeInfo, info => info.FixtureIds.Except(info.NonGroupFixtureIds));
        }

        /// <summary>
        /// Gets the non group fixture ids for the specified shape info object.
        /// </summary>
        /// <param name="shapeInfo">
        /// The shape info object representing the shape being interrogated.
        /// </param>
        /// <returns>
        /// The re-enumerable non group fixture ids assigned to the shape, otherwise an empty
        /// collection if it does not apply.
        /// </returns>
        public static IEnumerable<int> GetNonGroupFixtures(this AcwShapeEffectInformation shapeInfo)
        {
            // These are the fixtures added individually through AddNonGroupFixture; they stay in
            // the fixture ids too.
            return GetPropertyOrDefault(shapeInfo, info => info.NonGroupFixtureIds);
        }

        /// <summary>
        /// Gets the value from the specified shape info if it is the expected type of
        /// <see cref="ShapeInfo"/>, else return the specified default value.
        /// </summary>
        /// <typeparam name="T">
        /// <para>The type of the expected <see cref="ShapeInfo"/></para>
        /// <para>OR</para>
        /// <para>The type of the property being accessed</para>
        /// </typeparam>
        /// <param name="shapeInfo">
        /// The shape info object representing the shape being interrogated.
        /// </param>
        /// <param name="propertyLookup">
        /// A function representing the property to extract from the specified shape info object.
        /// </param>
        /// <param name="defaultValue">
        /// (Optional) The value to be returned if the property fails to be returned. Default is default.
        /// </param>
        /// <returns>
        /// The value from the specified shape info if it is the expected type of
        /// <see cref="ShapeInfo"/> or the <paramref name="defaultValue"/>.
        /// </returns>
        public static T GetPropertyOrDefault<T>(
            this AcwShapeEffectInformation shapeInfo,
            Func<ShapeInfo, T> propertyLookup,
            T defaultValue = default(T))
        {
            // Here a null or mismatched shape info gives defaultValue, which is null for reference
            // types unless one is passed. The lookup runs only once the type test passes.
            return shapeInfo?.ShapeInformation is ShapeInfo ? propertyLookup((ShapeInfo)shapeInfo.ShapeInformation) : defaultValue;
        }

        /// <summary>
        /// Gets the value from the specified shape info if it is the expected type of
        /// <see cref="ShapeInfoWithFixtures"/>, else an empty re-enumerable collection.
        /// </summary>
        /// <param name="shapeInfo">
        /// The shape info object representing the shape being interrogated.
        /// </param>
        /// <param name="propertyLookup">
        /// A function representing the property to extract from the specified shape info object.
        /// </param>
        /// <returns>
        /// The value from the specified shape info if it is the expected type of
        /// <see cref="ShapeInfoWithFixtures"/> or the empty collection<br/>
        /// - <see cref="Enumerable.Empty{TResult}"/>.
        /// </returns>
        private static IEnumerable<int> GetPropertyOrDefault(
            this AcwShapeEffectInformation shapeInfo,
            Func<ShapeInfoWithFixtures, IEnumerable<int>> propertyLookup)
        {
            // A null shape info, a null ShapeInformation or another shape type all fail the type
            // test and give an empty sequence. The lookup only runs on a matching type.
            return shapeInfo?.ShapeInformation is ShapeInfoWithFixtures
                       ? propertyLookup((ShapeInfoWithFixtures)shapeInfo.ShapeInformation)
                       : Enumerable.Empty<int>();
        }

        /// <summary>
        /// Inserts the specified fixture id to the fixture and non group fixture ids.
        /// </summary>
        /// <param name="shapeInfo">
        /// The shape info object representing the shape the fixture is being added to.
        /// </param>
        /// <param name="fixtureId">
        /// The fixture id to add.
        /// </param>
        public static void AddNonGroupFixture(this AcwShapeEffectInformation shapeInfo, int fixtureId)
        {
            ((ShapeInfoWithFixtures)shapeInfo.ShapeInformation).FixtureIds.Add(fixtureId);
            ((ShapeInfoWithFixtures)shapeInfo.ShapeInformation).NonGroupFixtureIds.Add(fixtureId);
        }

        /// <summary>
        /// Inserts the specified fixture id to the fixture ids, or, if it is already there,
        /// removes it from the non group fixture ids.
        /// </summary>
        /// <param name="shapeInfo">
        /// The shape info object representing the shape the fixture is being added to.
        /// </param>
        /// <param name="fixtureId">
        /// The fixture id to add.
        /// </param>
        public static void AddGroupFixture(this AcwShapeEffectInformation shapeInfo, int fixtureId)
        {
            // Unlike the getters, this throws if the shape info is null or is not
            // ShapeInfoWithFixtures.
            var info = ((ShapeInfoWithFixtures)shapeInfo.ShapeInformation);

            // A fixture already listed was added individually; the group now covers it, so it only
            // leaves the non-group list and is not listed twice.
            if (info.FixtureIds.Any(x => x == fixtureId))
            {
                info.NonGroupFixtureIds.Remove(fixtureId);
            }
            else
            {
                // It is added to the fixture ids alone, which makes it count as grouped rather
                // than individually added.
                info.FixtureIds.Add(fixtureId);
            }
        }

        /// <summary>
        /// Removes the specified fixture from the fixture and non group fixture ids.
        /// </summary>
        /// <param name="shapeInfo">
        /// The shape info object representing the shape the fixture is being removed from.
        /// </param>
        /// <param name="fixtureId">
        /// The fixture id to remove.
        /// </param>
        public static void RemoveFixture(this AcwShapeEffectInformation shapeInfo, int fixtureId)
        {
            ((ShapeInfoWithFixtures)shapeInfo.ShapeInformation).FixtureIds.Remove(fixtureId);
            ((ShapeInfoWithFixtures)shapeInfo.ShapeInformation).NonGroupFixtureIds.Remove(fixtureId);
        }
    }
}
