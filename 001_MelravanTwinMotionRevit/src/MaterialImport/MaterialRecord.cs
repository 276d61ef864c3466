/*
 * Holds one material's settings (GUID, name, diffuse color, opacity, texture lookup key, UV scale
 * and offset, JSON text and substitution key) and turns them into a scene material. The
 * constructor fills in defaults, and callers then change fields through the setters. ApplyMaterial
 * then asks the passed scene for a new C3DMaterial and copies the values onto it. The diffuse map
 * string is not stored on the record: it is looked up by key in the exporter's custom data each
 * time ApplyMaterial runs. The static Apply helpers each make one setter call on a material and
 * can be used without a record.
 */
namespace MaterialImport {
    using System;
    using DalnoRo.Framework.Mootools;
    using DalnoRo.Framework.MathLib;
    using System.Runtime.CompilerServices;
    
    internal class MaterialRecord {
        
        /// <summary>
        /// Written onto the created material by ApplyObjectGuid during ApplyMaterial.
        /// </summary>
        private long objectGuid;
        
        private System.String name;
        
        /// <summary>
        /// Set by the constructor and reachable only through the private accessors, while
        /// ApplyMaterial works with the exporter passed to it as an argument.
        /// </summary>
        private DocumentModel.SceneExporter exporter;
        
        /// <summary>
        /// Left at the struct's default until SetDiffuseColor is called, and its Red, Green and
        /// Blue parts are written to layer 0 of the material.
        /// </summary>
        private DalnoRo.Framework.MathLib.Color3 diffuseColor;
        
        /// <summary>
        /// Key into the exporter's custom data that yields the diffuse map string, and the
        /// constructor does not set it, so it stays null and no map is applied until a caller
        /// supplies it.
        /// </summary>
        private System.String lookupKey;
        
        /// <summary>
        /// Stored as opacity, where 1 means fully opaque, and turned into a transparency factor of
        /// one minus this value when the material is built.
        /// </summary>
        private System.Single opacity;
        
        /// <summary>
        /// Null until ApplyMaterial runs, and each call replaces it with a freshly created scene
        /// material.
        /// </summary>
        private DalnoRo.Framework.Mootools.C3DMaterial material;
        
        /// <summary>
        /// Starts at 1 in the constructor, the same as scaleV, while both offsets keep the float
        /// default of 0.
        /// </summary>
        private System.Single scaleU;
        
        private System.Single scaleV;
        
        private System.Single offsetU;
        
        private System.Single offsetV;
        
        /// <summary>
        /// An empty string means there is no JSON to forward, and the constructor starts it empty
        /// so ApplyMaterial skips the call unless a caller sets text.
        /// </summary>
        private System.String jsonData;
        
        /// <summary>
        /// Forwarded to the material only when it is not empty, and the constructor starts it
        /// empty.
        /// </summary>
        private System.String substitutionKey;

        /// <summary>
        /// Sets the identifying values and defaults: opacity 1, U and V scale 1, empty JSON and
        /// substitution key; the diffuse color, lookup key, offsets and material keep their type
        /// defaults.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MaterialRecord (DocumentModel.SceneExporter exporter , long objectGuid , System.String name ) {
            this.SetExporter(exporter);
            this.SetObjectGuid(objectGuid);
            this.SetName(name);
            this.SetOpacity(1f);
            this.SetScaleU(1f);
            this.SetScaleV(1f);
            this.SetJsonData(System.String.Empty);
            this.SetSubstitutionKey(System.String.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal long GetObjectGuid ( ) {
            return this.objectGuid;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetObjectGuid (long value ) {
            this.objectGuid = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal System.String GetName ( ) {
            return this.name;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetName (System.String value ) {
            this.name = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        private DocumentModel.SceneExporter GetExporter ( ) {
            return this.exporter;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        private void SetExporter (DocumentModel.SceneExporter value ) {
            this.exporter = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal DalnoRo.Framework.MathLib.Color3 GetDiffuseColor ( ) {
            return this.diffuseColor;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetDiffuseColor (DalnoRo.Framework.MathLib.Color3 value ) {
            this.diffuseColor = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal System.String GetLookupKey ( ) {
            return this.lookupKey;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetLookupKey (System.String value ) {
            this.lookupKey = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal System.Single GetOpacity ( ) {
            return this.opacity;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetOpacity (System.Single value ) {
            this.opacity = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal DalnoRo.Framework.Mootools.C3DMaterial GetMaterial ( ) {
            return this.material;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetMaterial (DalnoRo.Framework.Mootools.C3DMaterial value ) {
            this.material = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal System.Single GetScaleU ( ) {
            return this.scaleU;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetScaleU (System.Single value ) {
            this.scaleU = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal System.Single GetScaleV ( ) {
            return this.scaleV;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetScaleV (System.Single value ) {
            this.scaleV = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal System.Single GetOffsetU ( ) {
            return this.offsetU;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetOffsetU (System.Single value ) {
            this.offsetU = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal System.Single GetOffsetV ( ) {
            return this.offsetV;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetOffsetV (System.Single value ) {
            this.offsetV = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal System.String GetJsonData ( ) {
            return this.jsonData;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetJsonData (System.String value ) {
            this.jsonData = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal System.String GetSubstitutionKey ( ) {
            return this.substitutionKey;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetSubstitutionKey (System.String value ) {
            this.substitutionKey = value;
        }

        /// <summary>
        /// Builds the scene material in a fixed order: map lookup, creation, name, color,
        /// transparency and GUID first, then the optional JSON, substitution key and diffuse map,
        /// each applied only when it is non-empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ApplyMaterial (DocumentModel.SceneExporter exporter , DalnoRo.Framework.Mootools.C3DScene scene ) {
            System.String diffuseMap = System.String.Empty;
            // The null check runs first, so the lookup is never made with a null key; if there is
            // no key or no match, the map string is reset to empty, so the map step at the end is
            // skipped.
            if (this.GetLookupKey() == null || !exporter.GetCustomData().TryGetValue(this.GetLookupKey(), out diffuseMap))
            {
                diffuseMap = System.String.Empty;
            }
            // The material must exist before any of the setters below, since each of them goes
            // through GetMaterial.
            this.SetMaterial(scene.CreateMaterial());
            this.GetMaterial().SetName(this.GetName());
            // Color channels are written to layer 0, the same layer used for transparency and the
            // diffuse map.
            this.GetMaterial().SetDiffuseColor(0u, this.GetDiffuseColor().Red, this.GetDiffuseColor().Green, this.GetDiffuseColor().Blue);
            // The record keeps opacity, but the material takes transparency: opacity 0.25 gives a
            // factor of 0.75, and the default opacity of 1 gives 0.
            ApplyTransparency(this.GetMaterial(), 0u, (1f - this.GetOpacity()));
            ApplyObjectGuid(this.GetMaterial(), this.GetObjectGuid());
            // String inequality here compares contents, so only the exact empty string counts as
            // no data.
            if (this.GetJsonData() != System.String.Empty)
            {
                this.GetMaterial().SetJsonData(this.GetJsonData());
            }
            if (this.GetSubstitutionKey() != System.String.Empty)
            {
                ApplySubstitutionKey(this.GetMaterial(), this.GetSubstitutionKey());
            }
            // The diffuse map is applied last, on layer 0, and the Boolean returned by
            // ApplyDiffuseMaps is not used here.
            if (diffuseMap != System.String.Empty)
            {
                ApplyDiffuseMaps(this.GetMaterial(), diffuseMap, 0);
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ApplyTransparency (DalnoRo.Framework.Mootools.C3DMaterial material , System.UInt32 layer , System.Single factor ) {
            material.SetTransparencyFactor(layer, factor);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ApplyObjectGuid (DalnoRo.Framework.Mootools.C3DMaterial material , System.Int64 guid ) {
            material.SetObjectGUID(guid);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ApplySubstitutionKey (DalnoRo.Framework.Mootools.C3DMaterial material , System.String key ) {
            material.SetSubstitutionKey(key);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static System.Boolean ApplyDiffuseMaps (DalnoRo.Framework.Mootools.C3DMaterial material , System.String maps , System.Int32 layer ) {
            return material.SetDiffuseMaps(maps, layer);
        }
    }
}
