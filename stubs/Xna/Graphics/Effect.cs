// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics.Effect and its parts: no shader runs. An effect answers
// every parameter and technique name it is asked for (creating it on demand, as the shader would have had
// it); parameters hold the last value set; each technique has one pass; Begin/End/CommitChanges do nothing.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Unlike XNA, where an unknown name gives null from Parameters or Techniques, these
    /// collections add the name. The first lookup under a name creates the object, and later
    /// lookups return that same object under a lock. A new effect's CurrentTechnique is the one
    /// named Default, not one read from a compiled shader. BasicEffect's View, Projection,
    /// AmbientLightColor and VertexColorEnabled are plain properties that never reach its
    /// Parameters, and its device and pool arguments are ignored.
    /// </summary>
    public class Effect : GraphicsResource
    {
        private readonly EffectParameterCollection parameters = new EffectParameterCollection();
        private readonly EffectTechniqueCollection techniques = new EffectTechniqueCollection();

        internal Effect()
        {
            CurrentTechnique = techniques["Default"];
        }

        public EffectParameterCollection Parameters
        {
            get { return parameters; }
        }

        public EffectTechniqueCollection Techniques
        {
            get { return techniques; }
        }

        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin()
        {
        }

        public void End()
        {
        }

        public void CommitChanges()
        {
        }
    }

    public sealed class EffectPool
    {
        private EffectPool()
        {
        }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
        {
        }

        public Vector3 AmbientLightColor { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public bool VertexColorEnabled { get; set; }
    }

    public sealed class EffectParameter
    {
        // The last value set (a copy for arrays), for anyone inspecting the effect.
        internal object Value;

        internal EffectParameter()
        {
        }

        public void SetValue(int value)
        {
            Value = value;
        }

        public void SetValue(float value)
        {
            Value = value;
        }

        public void SetValue(float[] value)
        {
            Value = value == null ? null : (float[])value.Clone();
        }

        public void SetValue(Vector2 value)
        {
            Value = value;
        }

        public void SetValue(Vector2[] value)
        {
            Value = value == null ? null : (Vector2[])value.Clone();
        }

        public void SetValue(Vector3 value)
        {
            Value = value;
        }

        public void SetValue(Vector4 value)
        {
            Value = value;
        }

        public void SetValue(Matrix value)
        {
            Value = value;
        }

        public void SetValue(Matrix[] value)
        {
            Value = value == null ? null : (Matrix[])value.Clone();
        }

        public void SetValue(Texture value)
        {
            Value = value;
        }
    }

    public sealed class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection()
        {
        }

        public EffectParameter this[string name]
        {
            get
            {
                lock (parameters)
                {
                    EffectParameter parameter;
                    if (!parameters.TryGetValue(name, out parameter))
                    {
                        parameter = new EffectParameter();
                        parameters.Add(name, parameter);
                    }
                    return parameter;
                }
            }
        }
    }

    public sealed class EffectTechnique
    {
        private readonly EffectPassCollection passes = new EffectPassCollection();

        internal EffectTechnique()
        {
        }

        public EffectPassCollection Passes
        {
            get { return passes; }
        }
    }

    public sealed class EffectTechniqueCollection
    {
        private readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        internal EffectTechniqueCollection()
        {
        }

        public EffectTechnique this[string name]
        {
            get
            {
                lock (techniques)
                {
                    EffectTechnique technique;
                    if (!techniques.TryGetValue(name, out technique))
                    {
                        technique = new EffectTechnique();
                        techniques.Add(name, technique);
                    }
                    return technique;
                }
            }
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass()
        {
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public sealed class EffectPassCollection
    {
        private readonly List<EffectPass> passes = new List<EffectPass> { new EffectPass() };

        internal EffectPassCollection()
        {
        }

        public EffectPass this[int index]
        {
            get { return passes[index]; }
        }

        public List<EffectPass>.Enumerator GetEnumerator()
        {
            return passes.GetEnumerator();
        }
    }
}
