/*
 * Reads and edits the fixture ids kept on an effect's shape information, which only a
 * ShapeInfoWithFixtures carries. FixtureIds lists every fixture on the shape, NonGroupFixtureIds
 * marks those added singly, and the grouped ones are the rest. The readers other than
 * GetFixtureIds go through GetPropertyOrDefault and give an empty sequence for any other shape.
 * The writers cast directly, so they throw InvalidCastException on any other shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan.Shapes;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Titan.Controllers
{
    public static class ShapeInfoExtensions
    {
        public static IEnumerable<int> GetFixtureIds(this AcwShapeEffectInformation shapeInfo)
        {
            var sphereInfo = shapeInfo.ShapeInformation as ShapeInfoWithFixtures;

            // Any other shape, including a null ShapeInformation, yields an empty sequence.
            return sphereInfo != null ? sphereInfo.FixtureIds : Enumerable.Empty<int>();
        }

        public static IEnumerable<int> GetGroupedFixtures(this AcwShapeEffectInformation shapeInfo)
        {
            // Any ShapeInfo that is not ShapeInfoWithFixtures, and a null shapeInfo, yield an
            // empty sequence.
            return shapeInfo.GetPropertyOrDefault(info => info is ShapeInfoWithFixtures ? ((ShapeInfoWithFixtures) info).FixtureIds.Except(((ShapeInfoWithFixtures) info).NonGroupFixtureIds) : Enumerable.Empty<int>(), Enumerable.Empty<int>());
        }

        public static IEnumerable<int> GetNonGroupFixtures(this AcwShapeEffectInformation shapeInfo)
        {
            // The cast to IEnumerable<int> gives both branches of the conditional one type.
            return shapeInfo.GetPropertyOrDefault(info => info is ShapeInfoWithFixtures ? (IEnumerable<int>) ((ShapeInfoWithFixtures) info).NonGroupFixtureIds : Enumerable.Empty<int>(), Enumerable.Empty<int>());
        }

        public static IEnumerable<int> GetGroupId(this AcwShapeEffectInformation shapeInfo)
        {
            return shapeInfo.GetPropertyOrDefault(info => info is ShapeInfoWithFixtures ? (IEnumerable<int>) ((ShapeInfoWithFixtures) info).GroupIds : Enumerable.Empty<int>(), Enumerable.Empty<int>());
        }

        public static void AddNonGroupFixture(this AcwShapeEffectInformation shapeInfo, int fixtureId)
        {
            // Adding to both lists is what keeps the fixture out of GetGroupedFixtures.
            var shapeInfoWithFixtures = (ShapeInfoWithFixtures) shapeInfo.ShapeInformation;

            shapeInfoWithFixtures.FixtureIds.Add(fixtureId);
            shapeInfoWithFixtures.NonGroupFixtureIds.Add(fixtureId);
        }

        public static void AddGroupFixture(this AcwShapeEffectInformation shapeInfo, int fixtureId)
        {
            var shapeInfoWithFixtures = (ShapeInfoWithFixtures)shapeInfo.ShapeInformation;

            // A fixture already present, for example 5 added singly, is only dropped from
            // NonGroupFixtureIds and so becomes grouped. A new fixture goes into FixtureIds alone.
            if (shapeInfoWithFixtures.FixtureIds.Any(x => x == fixtureId))
            {
                shapeInfoWithFixtures.NonGroupFixtureIds.Remove(fixtureId);
            }
            else
            {
                shapeInfoWithFixtures.FixtureIds.Add(fixtureId);
            }
        }

        public static void RemoveFixture(this AcwShapeEffectInformation shapeInfo, int fixtureId)
        {
            var shapeInfoWithFixtures = (ShapeInfoWithFixtures) shapeInfo.ShapeInformation;
            
            // Removing from both lists drops the fixture from the grouped and the non-group
            // results alike.
            shapeInfoWithFixtures.FixtureIds.Remove(fixtureId);
            shapeInfoWithFixtures.NonGroupFixtureIds.Remove(fixtureId);
        }

        /// <summary>
        /// Applies propertyLookup only when shapeInfo is not null and its ShapeInformation is a
        /// ShapeInfo. Otherwise it returns defaultValue.
        /// </summary>
        public static T GetPropertyOrDefault<T>(this AcwShapeEffectInformation shapeInfo,
            Func<ShapeInfo, T> propertyLookup, T defaultValue = default(T))
        {
            return shapeInfo != null && shapeInfo.ShapeInformation is ShapeInfo
                ? propertyLookup((ShapeInfo) shapeInfo.ShapeInformation)
                : defaultValue;
        }
    }
}
