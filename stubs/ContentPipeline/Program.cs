/*
 * Stand-in for XNA 3.1's content pipeline (host tool, not rebuilt). No art is in the repository,
 * so this console program writes placeholder versions of the game's own content files into the
 * folder given as its first argument (the game's output Content folder), in the layouts the
 * game's readers read (see ContentWriter for the encoding):
 *   default_savegame                     SavedGame with no staff ghosts
 *   Tracks/Track01 ... Track10_mirrored  SceneModel: no visual geometry, one flat ground
 *   Tracks/podium                        collision mesh, a closed spline loop, bounds (the podium
 *                                        also has four avatar spectators)
 *   Models/vc_<car>_<a..f>               car models: chassis and four tyre boxes with joints
 *   Models/sky_skydome                   one empty mesh
 *   Models/game_merry-go-round           one empty mesh and one box collision mesh
 *   Particles/emitter_rain, emitter_snow, emitter_sand   particle settings
 * and the Textures and Models folders the Preloader scans. Textures, fonts, effects and sounds
 * need no file. Each folder is written in one case (the game also names tracks/, models/ and
 * particles/ in lower case); the XNA stand-in's loader resolves asset names case-insensitively.
 */
using System;
using System.IO;

namespace ContentPipeline
{
    public static class Program
    {
        // Ground square half size and height range of the track bounds, in metres.
        const float GroundHalfSize = 50f;
        // The spline: a circle of 24 chords (about 200 m) with the last node on the first.
        const float SplineRadius = 32f;
        const int SplineChords = 24;
        const float RoadHalfWidth = 6f;

        static readonly string[] Tracks =
        {
            "Track01", "Track01_mirrored", "Track02", "Track02_mirrored", "Track04", "Track04_mirrored",
            "Track05", "Track05_mirrored", "Track08", "Track08_mirrored", "Track09", "Track09_mirrored",
            "Track10", "Track10_mirrored",
        };

        static readonly string[] Cars =
        {
            "vc_cama", "vc_proto", "vc_suv", "vc_maggiolone", "vc_royalcar", "vc_shoppingcar",
            "vc_battlecargalactica",
        };

        static readonly string[] CarVersions = { "_a", "_b", "_c", "_d", "_e", "_f" };

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ContentPipeline <GameOutDir>/Content");
                return 1;
            }

            string root = args[0];
            Directory.CreateDirectory(Path.Combine(root, "Textures"));
            Directory.CreateDirectory(Path.Combine(root, "Models"));

            // SavedGame: no staff ghost records.
            Write(root, "default_savegame", w => w.Write(0));

            foreach (string track in Tracks)
            {
                Write(root, "Tracks/" + track, w => WriteTrack(w, false));
            }
            Write(root, "Tracks/podium", w => WriteTrack(w, true));

            foreach (string car in Cars)
            {
                foreach (string version in CarVersions)
                {
                    Write(root, "Models/" + car + version, WriteCar);
                }
            }
            Write(root, "Models/sky_skydome", w => WriteModel(w, "skydome", new float[] { -1f, 0f, -1f, 1f, 1f, 1f }, false));
            Write(root, "Models/game_merry-go-round", w => WriteModel(w, "merry-go-round", new float[] { -3f, 0f, -3f, 3f, 1f, 3f }, true));

            int alpha = ContentWriter.BlendSourceAlpha;
            int inverseAlpha = ContentWriter.BlendInverseSourceAlpha;
            Write(root, "Particles/emitter_rain", w => WriteParticles(w, 4096, 1.5, 0f, 0f, 0.5f, -12f, -10f, alpha, inverseAlpha));
            Write(root, "Particles/emitter_snow", w => WriteParticles(w, 4096, 6.0, 0f, 0f, 1f, -2f, -1f, alpha, inverseAlpha));
            Write(root, "Particles/emitter_sand", w => WriteParticles(w, 256, 1.0, 0.3f, 0f, 1f, 0.5f, 1.5f, alpha, inverseAlpha));
            return 0;
        }

        /// <summary>
        /// Writes one asset: the flag byte of its ReadObject, then its value.
        /// </summary>
        static void Write(string root, string assetName, Action<ContentWriter> writeValue)
        {
            string path = Path.Combine(root, assetName.Replace('/', Path.DirectorySeparatorChar) + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ContentWriter w = new ContentWriter(File.Create(path)))
            {
                w.BeginObject();
                writeValue(w);
            }
        }

        /// <summary>
        /// SceneModel (SceneModel.Load).
        /// </summary>
        static void WriteTrack(ContentWriter w, bool podium)
        {
            float l = GroundHalfSize;
            float[] bounds = { -l, -10f, -l, l, 20f, l };
            float[] shadowBounds = { -l, -1f, -l, l, 10f, l };
            w.ObjectBox(bounds);                // aabb: leaving it respawns the car
            w.ObjectSphereAround(bounds);       // aabs
            w.ObjectBox(shadowBounds);          // shadow casters
            w.ObjectBox(shadowBounds);          // shadow receivers (also the rain and snow volume)

            w.Write(0);                         // materials
            w.Write(0);                         // buffers
            w.Write(0);                         // layers

            // One ground collision mesh at y = 0. The game reverses each triangle (c, b, a) and
            // the physics takes Cross(b - c, a - c) as its normal, which points up for these.
            w.Write(1);
            w.ObjectVector3Array(new[]
            {
                new[] { -l, 0f, -l }, new[] { l, 0f, -l }, new[] { l, 0f, l }, new[] { -l, 0f, l },
            });
            w.ObjectInt32Array(new[] { 0, 1, 2, 0, 2, 3 });
            w.Write(0);                         // ignored

            // Spline nodes (raw centre and radius): a circle starting at (R, 0, 0) heading -Z,
            // closed by a last node on the first one.
            w.Write(SplineChords + 1);
            for (int i = 0; i <= SplineChords; i++)
            {
                double angle = 2.0 * Math.PI * (i % SplineChords) / SplineChords;
                w.WriteVector3((float)(SplineRadius * Math.Cos(angle)), 0f, (float)(-SplineRadius * Math.Sin(angle)));
                w.Write(RoadHalfWidth);
            }

            w.Write(0);                         // AI obstacles

            if (!podium)
            {
                w.Write(0);                     // entities
                return;
            }

            // Four avatar spectators behind the podium places.
            float[] avatarZ = { 0.2f, -1.066f, 1.119f, 3.2f };
            w.Write(avatarZ.Length);
            foreach (float z in avatarZ)
            {
                w.Write("avatar");
                w.Write("avatar");
                w.WriteVector3(2.5f, 0f, z);
                w.WriteQuaternionIdentity();
                w.ObjectEmptyDictionary();
            }
        }

        /// <summary>
        /// A car (Model.Load, CarObject): chassis 1.6 wide, 0.6 high, 3.6 long, 0.35 above the
        /// ground; tyres of radius 0.35 and width 0.25 (front = -Z, left = -X), each mesh with its
        /// own joint placed at the tyre centre.
        /// </summary>
        static void WriteCar(ContentWriter w)
        {
            string[] names = { "chassis", "tyre_ant_left", "tyre_ant_right", "tyre_post_left", "tyre_post_right" };
            float[][] centres =
            {
                new[] { 0f, 0f, 0f },
                new[] { -0.7f, 0.35f, -1.2f }, new[] { 0.7f, 0.35f, -1.2f },
                new[] { -0.7f, 0.35f, 1.2f }, new[] { 0.7f, 0.35f, 1.2f },
            };
            float[][] boxes = new float[5][];
            boxes[0] = new[] { -0.8f, 0.35f, -1.8f, 0.8f, 0.95f, 1.8f };
            for (int i = 1; i < 5; i++)
            {
                float[] c = centres[i];
                boxes[i] = new[] { c[0] - 0.125f, c[1] - 0.35f, c[2] - 0.35f, c[0] + 0.125f, c[1] + 0.35f, c[2] + 0.35f };
            }

            float[] bounds = { -0.825f, 0f, -1.8f, 0.825f, 0.95f, 1.8f };
            w.ObjectBox(bounds);
            w.ObjectSphereAround(bounds);

            w.Write(1);
            w.PlainMaterial("car");

            // Joints: local and absolute transforms (no parents, so both the same).
            w.Write(names.Length);
            foreach (float[] c in centres)
            {
                w.WriteTranslationMatrix(c[0], c[1], c[2]);
                w.WriteTranslationMatrix(c[0], c[1], c[2]);
            }

            w.Write(1);
            w.EmptyGeometryBuffer();

            w.Write(names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                WriteEmptyMesh(w, names[i], i, boxes[i]);
            }

            w.Write(0);                         // collision meshes
            w.Write(0);                         // AI obstacle spheres
        }

        /// <summary>
        /// A model with one empty mesh and no joints, and optionally one box collision mesh equal
        /// to the mesh box.
        /// </summary>
        static void WriteModel(ContentWriter w, string meshName, float[] box, bool collisionBox)
        {
            w.ObjectBox(box);
            w.ObjectSphereAround(box);

            w.Write(1);
            w.PlainMaterial(meshName);
            w.Write(0);                         // joints

            w.Write(1);
            w.EmptyGeometryBuffer();

            w.Write(1);
            WriteEmptyMesh(w, meshName, -1, box);

            if (collisionBox)
            {
                w.Write(1);
                w.Write(true);                  // represents a box
                w.Write(false);                 // not a sphere
                w.ObjectBox(box);
                w.WriteTranslationMatrix(0f, 0f, 0f);
            }
            else
            {
                w.Write(0);
            }

            w.Write(0);                         // AI obstacle spheres
        }

        /// <summary>
        /// A mesh of material 0 and buffer 0 that draws nothing.
        /// </summary>
        static void WriteEmptyMesh(ContentWriter w, string name, int joint, float[] box)
        {
            w.Write(name);
            w.Write(joint);
            w.Write(0);                         // material
            w.Write(0);                         // buffer
            w.ObjectBox(box);
            w.ObjectSphereAround(box);
            w.Write(0);                         // FirstIndex
            w.Write(0);                         // IndexCount
            w.Write(0);                         // FirstVertex
            w.Write(0);                         // VertexCount
        }

        /// <summary>
        /// ParticleSettings (ParticleSettingsReader): a blank effect and its technique name, then
        /// the ring size, particle lifetime, velocities and blend factors.
        /// </summary>
        static void WriteParticles(ContentWriter w, int maxParticles, double durationSeconds, float emitterVelocitySensitivity,
            float minHorizontal, float maxHorizontal, float minVertical, float maxVertical, int sourceBlend, int destinationBlend)
        {
            w.ObjectEmptyEffect();
            w.Write("Particles");
            w.Write(maxParticles);
            w.ObjectTimeSpan(durationSeconds);
            w.Write(emitterVelocitySensitivity);
            w.Write(minHorizontal);
            w.Write(maxHorizontal);
            w.Write(minVertical);
            w.Write(maxVertical);
            w.ObjectEnum(sourceBlend);
            w.ObjectEnum(destinationBlend);
        }
    }
}
