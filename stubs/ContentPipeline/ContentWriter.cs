/*
 * Stand-in for XNA 3.1's content pipeline (host tool): the writer side of the XNA stand-in's own
 * .xnb encoding, mirroring stubs/Xna's ContentReader. An .xnb file is exactly one ReadObject<T>()
 * of the asset's type. ReadObject<T>() is a Byte flag (0 = null, nothing follows; 1 = a value
 * follows) and then the value: the game's own readers read plain BinaryReader values and nested
 * ReadObject calls; Vector3/Quaternion are Singles X,Y,Z(,W); Matrix is 16 Singles M11..M44;
 * BoundingBox is Min then Max; BoundingSphere is Center then Radius; arrays and lists are an Int32
 * count and that many ReadObject elements; Dictionary<string, object> is an Int32 count and that
 * many { key, CLR type name, ReadObject value }; TimeSpan is Int64 ticks; an enum is an Int32.
 * The Write* methods below write raw values; the Object* methods write the flag byte first.
 */
using System.IO;
using System.Text;

namespace ContentPipeline
{
    public sealed class ContentWriter : BinaryWriter
    {
        // XNA 3.1 enum values, as the stand-in's enums must declare them.
        public const int BlendSourceAlpha = 5;
        public const int BlendInverseSourceAlpha = 6;
        public const int VertexElementFormatVector3 = 2;
        public const int VertexElementMethodDefault = 0;
        public const int VertexElementUsagePosition = 0;

        public ContentWriter(Stream output)
            : base(output, new UTF8Encoding(false))
        {
        }

        /// <summary>
        /// The flag byte of a ReadObject: a value follows.
        /// </summary>
        public void BeginObject()
        {
            Write((byte)1);
        }

        public void WriteVector3(float x, float y, float z)
        {
            Write(x);
            Write(y);
            Write(z);
        }

        public void WriteQuaternionIdentity()
        {
            WriteVector3(0f, 0f, 0f);
            Write(1f);
        }

        /// <summary>
        /// A translation matrix, row-major, translation in M41..M43.
        /// </summary>
        public void WriteTranslationMatrix(float x, float y, float z)
        {
            float[] m = { 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, x, y, z, 1f };
            foreach (float value in m)
            {
                Write(value);
            }
        }

        public void ObjectBox(float[] box)
        {
            BeginObject();
            foreach (float value in box)
            {
                Write(value);
            }
        }

        /// <summary>
        /// The sphere around a box { minX, minY, minZ, maxX, maxY, maxZ }.
        /// </summary>
        public void ObjectSphereAround(float[] box)
        {
            float dx = box[3] - box[0];
            float dy = box[4] - box[1];
            float dz = box[5] - box[2];
            BeginObject();
            WriteVector3((box[0] + box[3]) / 2f, (box[1] + box[4]) / 2f, (box[2] + box[5]) / 2f);
            Write((float)System.Math.Sqrt(dx * dx + dy * dy + dz * dz) / 2f);
        }

        /// <summary>
        /// Vector3[]: each element { x, y, z } with its own flag byte.
        /// </summary>
        public void ObjectVector3Array(float[][] points)
        {
            BeginObject();
            Write(points.Length);
            foreach (float[] p in points)
            {
                BeginObject();
                WriteVector3(p[0], p[1], p[2]);
            }
        }

        public void ObjectInt32Array(int[] values)
        {
            BeginObject();
            Write(values.Length);
            foreach (int value in values)
            {
                BeginObject();
                Write(value);
            }
        }

        public void ObjectEmptyDictionary()
        {
            BeginObject();
            Write(0);
        }

        public void ObjectTimeSpan(double seconds)
        {
            BeginObject();
            Write(System.TimeSpan.FromSeconds(seconds).Ticks);
        }

        public void ObjectEnum(int value)
        {
            BeginObject();
            Write(value);
        }

        /// <summary>
        /// An effect with no compiled code: the stand-in's reader makes a blank placeholder.
        /// </summary>
        public void ObjectEmptyEffect()
        {
            BeginObject();
            Write(0);
        }

        /// <summary>
        /// One geometry buffer: a declaration with one Position (Vector3) element in stream 0, an
        /// empty vertex buffer and an empty 16-bit index buffer.
        /// </summary>
        public void EmptyGeometryBuffer()
        {
            BeginObject();
            Write(1);
            Write((short)0);
            Write((short)0);
            Write(VertexElementFormatVector3);
            Write(VertexElementMethodDefault);
            Write(VertexElementUsagePosition);
            Write((byte)0);

            BeginObject();
            Write(0);

            BeginObject();
            Write(true);
            Write(0);
        }

        /// <summary>
        /// A material as MaterialManager.ParseMaterial reads it: name, five flags, no maps.
        /// </summary>
        public void PlainMaterial(string name)
        {
            Write(name);
            Write(false);   // transparent
            Write(false);   // colorkey
            Write(false);   // reflective
            Write(true);    // shadow caster
            Write(true);    // shadow receiver
            Write(false);   // no diffuse map
            Write(false);   // no specular map
            Write(false);   // no ambient occlusion map
        }
    }
}
