// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Content.ContentReader: reads one asset file in the stand-in's own
// encoding (the real XNB format is not used). ENCODING (content files are written in it):
//
// ReadObject<T>(): one Byte flag: 0 = null/default(T), nothing follows; 1 = a value of T follows, encoded as:
//  * T with a game reader (ContentTypeReader<T> found by reflection): whatever that reader reads (reader.Read(this, default(T))).
//  * bool Boolean; int Int32; float Single; string String (BinaryWriter length-prefixed UTF-8); TimeSpan Int64 ticks; any enum (e.g. Blend) Int32.
//  * Vector2/3/4, Quaternion: Singles X,Y,Z(,W); Matrix: 16 Singles M11,M12,...,M44; BoundingBox: Min then Max (3 Singles each); BoundingSphere: Center (3 Singles) then Radius (Single).
//  * E[] and List<E>: Int32 count, then count × ReadObject<E>() (each element with its own flag byte).
//  * Dictionary<string, object>: Int32 count, then count × { String key; String typeName (CLR full name, e.g. "System.Single", "System.String", "System.Int32", "System.Boolean", "Microsoft.Xna.Framework.BoundingBox", "Microsoft.Xna.Framework.BoundingSphere", "Microsoft.Xna.Framework.Vector3"); the value as ReadObject<that type>() }.
//  * VertexDeclaration: Int32 count, count × { Int16 stream; Int16 offset; Int32 VertexElementFormat; Int32 VertexElementMethod; Int32 VertexElementUsage; Byte usageIndex } (device = the game's graphics device or null).
//  * VertexBuffer: Int32 sizeInBytes, then that many bytes. IndexBuffer: Boolean sixteenBits, Int32 sizeInBytes, then the bytes.
//  * Effect: Int32 byteCount, then that many bytes (compiled code, ignored) -> a blank Effect as above.
// A `.xnb` file = exactly one ReadObject<T>() of the asset's type (flag byte first).
//
// ("A blank Effect as above": an effect that answers every parameter and technique name, see Graphics/Effect.cs.)
// Enum numbers used in content: Blend SourceAlpha = 5, InverseSourceAlpha = 6 (XNA's numbers, e.g. One = 2);
// VertexElementFormat Single = 0, Vector2 = 1, Vector3 = 2, Color = 4 (4, 8, 12, 4 bytes); VertexElementMethod
// Default = 0; VertexElementUsage Position = 0, Normal = 3, TextureCoordinate = 5, Color = 10.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public sealed class ContentReader : BinaryReader
    {
        private static readonly object readersLock = new object();
        private static readonly Dictionary<Type, IContentTypeReader> readers = new Dictionary<Type, IContentTypeReader>();
        private static readonly Dictionary<Type, Type> readerTypes = new Dictionary<Type, Type>();
        private static int scannedAssemblies = -1;

        private readonly ContentManager contentManager;
        private readonly string assetName;
        private readonly GraphicsDevice graphicsDevice;

        internal ContentReader(ContentManager contentManager, Stream input, string assetName, GraphicsDevice graphicsDevice)
            : base(input)
        {
            this.contentManager = contentManager;
            this.assetName = assetName;
            this.graphicsDevice = graphicsDevice;
        }

        public ContentManager ContentManager
        {
            get { return contentManager; }
        }

        public string AssetName
        {
            get { return assetName; }
        }

        public Vector3 ReadVector3()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            return new Vector3(x, y, ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            float z = ReadSingle();
            return new Quaternion(x, y, z, ReadSingle());
        }

        public Matrix ReadMatrix()
        {
            float[] m = new float[16];
            for (int i = 0; i < 16; i++)
            {
                m[i] = ReadSingle();
            }
            return new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7],
                              m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
        }

        public T ReadObject<T>()
        {
            object value = ReadObject(typeof(T));
            return value == null ? default(T) : (T)value;
        }

        private object ReadObject(Type type)
        {
            byte flag = ReadByte();
            if (flag == 0)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (flag != 1)
            {
                throw new ContentLoadException("Asset " + assetName + ": bad object flag " + flag + " for " + type.FullName + ".");
            }
            return ReadValue(type);
        }

        private object ReadValue(Type type)
        {
            IContentTypeReader reader = FindReader(type);
            if (reader != null)
            {
                return reader.ReadAsObject(this);
            }
            if (type == typeof(bool)) return ReadBoolean();
            if (type == typeof(int)) return ReadInt32();
            if (type == typeof(float)) return ReadSingle();
            if (type == typeof(string)) return ReadString();
            if (type == typeof(TimeSpan)) return TimeSpan.FromTicks(ReadInt64());
            if (type.IsEnum) return Enum.ToObject(type, ReadInt32());
            if (type == typeof(Vector2))
            {
                float x = ReadSingle();
                return new Vector2(x, ReadSingle());
            }
            if (type == typeof(Vector3)) return ReadVector3();
            if (type == typeof(Vector4))
            {
                Vector3 xyz = ReadVector3();
                return new Vector4(xyz, ReadSingle());
            }
            if (type == typeof(Quaternion)) return ReadQuaternion();
            if (type == typeof(Matrix)) return ReadMatrix();
            if (type == typeof(BoundingBox))
            {
                Vector3 min = ReadVector3();
                return new BoundingBox(min, ReadVector3());
            }
            if (type == typeof(BoundingSphere))
            {
                Vector3 center = ReadVector3();
                return new BoundingSphere(center, ReadSingle());
            }
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                Type elementType = type.GetElementType();
                int count = ReadInt32();
                Array array = Array.CreateInstance(elementType, count);
                for (int i = 0; i < count; i++)
                {
                    array.SetValue(ReadObject(elementType), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elementType = type.GetGenericArguments()[0];
                int count = ReadInt32();
                IList list = (IList)Activator.CreateInstance(type);
                for (int i = 0; i < count; i++)
                {
                    list.Add(ReadObject(elementType));
                }
                return list;
            }
            if (type == typeof(Dictionary<string, object>))
            {
                int count = ReadInt32();
                Dictionary<string, object> dictionary = new Dictionary<string, object>(count);
                for (int i = 0; i < count; i++)
                {
                    string key = ReadString();
                    string typeName = ReadString();
                    dictionary[key] = ReadObject(FindType(typeName));
                }
                return dictionary;
            }
            if (type == typeof(VertexDeclaration))
            {
                int count = ReadInt32();
                VertexElement[] elements = new VertexElement[count];
                for (int i = 0; i < count; i++)
                {
                    short stream = ReadInt16();
                    short offset = ReadInt16();
                    VertexElementFormat format = (VertexElementFormat)ReadInt32();
                    VertexElementMethod method = (VertexElementMethod)ReadInt32();
                    VertexElementUsage usage = (VertexElementUsage)ReadInt32();
                    elements[i] = new VertexElement(stream, offset, format, method, usage, ReadByte());
                }
                return new VertexDeclaration(graphicsDevice, elements);
            }
            if (type == typeof(VertexBuffer))
            {
                return new VertexBuffer(ReadBytesExactly(ReadInt32()));
            }
            if (type == typeof(IndexBuffer))
            {
                bool sixteenBits = ReadBoolean();
                return new IndexBuffer(sixteenBits, ReadBytesExactly(ReadInt32()));
            }
            if (type == typeof(Effect))
            {
                ReadBytesExactly(ReadInt32());
                return new Effect();
            }
            throw new ContentLoadException("Asset " + assetName + ": no reader for type " + type.FullName + ".");
        }

        private byte[] ReadBytesExactly(int count)
        {
            byte[] bytes = ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException("Asset " + assetName + " ends early.");
            }
            return bytes;
        }

        private static Type FindType(string typeName)
        {
            Type type = Type.GetType(typeName);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            throw new ContentLoadException("Unknown type " + typeName + ".");
        }

        // The game's ContentTypeReader<T> for the type, if any (readers are found in the loaded assemblies).
        private static IContentTypeReader FindReader(Type type)
        {
            lock (readersLock)
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (assemblies.Length != scannedAssemblies)
                {
                    scannedAssemblies = assemblies.Length;
                    readerTypes.Clear();
                    foreach (Assembly assembly in assemblies)
                    {
                        ScanForReaders(assembly);
                    }
                }
                IContentTypeReader reader;
                if (readers.TryGetValue(type, out reader))
                {
                    return reader;
                }
                Type readerType;
                if (!readerTypes.TryGetValue(type, out readerType))
                {
                    return null;
                }
                reader = (IContentTypeReader)Activator.CreateInstance(readerType, true);
                readers[type] = reader;
                return reader;
            }
        }

        private static void ScanForReaders(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            catch (Exception)
            {
                return;
            }
            foreach (Type candidate in types)
            {
                if (candidate == null || candidate.IsAbstract || candidate.IsGenericTypeDefinition)
                {
                    continue;
                }
                for (Type t = candidate.BaseType; t != null; t = t.BaseType)
                {
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ContentTypeReader<>))
                    {
                        readerTypes[t.GetGenericArguments()[0]] = candidate;
                        break;
                    }
                }
            }
        }
    }
}
