/*
 * Defines the fixed set of surface property keys as string constants, each paired with a private
 * static TitanSurfaceProperties instance built from the same key. The static constructor creates
 * all eleven instances through the base PropertyId constructor before the type's static members
 * are first used. Implicit operators let callers pass either a string or an instance wherever the
 * other is expected, and they hand the actual conversion to the base class.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Media
{
    [DataContract]
    public class TitanSurfaceProperties : PropertyId<TitanSurfaceProperties>
    {
        // Base properties    
        public const string Id = "Id";
        private static TitanSurfaceProperties id;

        public const string Legend = "Legend";
        private static TitanSurfaceProperties legend;

        /// <summary>
        /// The key text is "IconId", not the constant's name, so any lookup by string must use that
        /// value.
        /// </summary>
        public const string Icon = "IconId";
        private static TitanSurfaceProperties icon;

        public const string Halo = "Halo";
        private static TitanSurfaceProperties halo;

        // TitanSurface Properties
        public const string UserNumber = "UserNumber";
        private static TitanSurfaceProperties userNumber;

        public const string SurfaceType = "SurfaceType";
        private static TitanSurfaceProperties surfaceType;

        public const string Layers = "Layers";
        private static TitanSurfaceProperties layers;

        public const string AssignedServerDeviceId = "AssignedServerDeviceId";
        private static TitanSurfaceProperties assignedServerDeviceId;

        public const string AssignedOutputs = "AssignedOutputs";
        private static TitanSurfaceProperties assignedOutputs;

        public const string CanvasResolution = "CanvasResolution";
        private static TitanSurfaceProperties canvasResolution;

        public const string LayerRenderOrder = "LayerRenderOrder";
        private static TitanSurfaceProperties layerRenderOrder;

        static TitanSurfaceProperties()
        {
            id = new TitanSurfaceProperties(TitanSurfaceProperties.Id);
            legend = new TitanSurfaceProperties(TitanSurfaceProperties.Legend);
            icon = new TitanSurfaceProperties(TitanSurfaceProperties.Icon);
            halo = new TitanSurfaceProperties(TitanSurfaceProperties.Halo);

            userNumber = new TitanSurfaceProperties(TitanSurfaceProperties.UserNumber);
            surfaceType = new TitanSurfaceProperties(TitanSurfaceProperties.SurfaceType);
            layers = new TitanSurfaceProperties(TitanSurfaceProperties.Layers);
            assignedServerDeviceId = new TitanSurfaceProperties(TitanSurfaceProperties.AssignedServerDeviceId);
            assignedOutputs = new TitanSurfaceProperties(TitanSurfaceProperties.AssignedOutputs);
            canvasResolution = new TitanSurfaceProperties(TitanSurfaceProperties.CanvasResolution);
            layerRenderOrder = new TitanSurfaceProperties(TitanSurfaceProperties.LayerRenderOrder);
        }

        /// <summary>
        /// Private, so code outside this class cannot create instances directly.
        /// </summary>
        private TitanSurfaceProperties(string key)
            : base(key)
        { }

        public static implicit operator string(TitanSurfaceProperties a)
        {
            // The upcast to the base type is required: casting a directly to string here would
            // select this same operator and recurse without end.
            return (string)(PropertyId<TitanSurfaceProperties>)a;
        }

        public static implicit operator TitanSurfaceProperties(string a)
        {
            // The string is first converted by the base type's operator and then downcast; the
            // downcast throws InvalidCastException unless that result is a TitanSurfaceProperties
            // instance.
            return (TitanSurfaceProperties)(PropertyId<TitanSurfaceProperties>)a;
        }

    }
}
