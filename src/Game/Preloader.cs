/*
 * Fills the content manager's cache ahead of use by turning folder wildcards into asset loads,
 * with the asset type chosen from the folder name. Loading runs either on the calling thread or on
 * a low-priority background thread. The thread field doubles as the completion flag: the thread
 * clears it when loading ends, and HasFinished and WaitFinishEvent poll it. Loaded objects are
 * kept in a list so their references stay reachable.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using System.Threading;

namespace Game
{
    using SceneManagement;

    public class Preloader
    {
        /// <summary>
        /// Only ever added to, and always under a lock, because the loading thread writes it.
        /// </summary>
        private List<Object> preloaded_objects = new List<Object>();
        Thread thread = null;
        List<string> wildcards = null;

        #region PreloadContextPrivate
        public void PreloadContent<T>(string i_wildcard)
        {
            // get directory and local wildcard
            string directory = Path.GetDirectoryName(i_wildcard);
            string wildcard  = Path.GetFileName(i_wildcard);

            // root directory
            string rootDirectory = Path.Combine(Globals.contentManager.RootDirectory, directory);

            // get list of files
            string[] files = Directory.GetFiles(rootDirectory, wildcard);

            // load all files
            foreach (string file in files)
            {
                // asset name is relative to the RootDirectory, removed file extension
                string assetName = directory + "/" + Path.GetFileNameWithoutExtension(file);

                // load file
                try
                {
                    Object asset = Globals.contentManager.Load<T>(assetName);

                    if (asset != null)
                    {
                        // add object to preloaded object list
                        lock (preloaded_objects)
                        {
                            preloaded_objects.Add(asset);
                        }
                    }

                }
                catch (Exception)
                {
                    // A file that fails to load is skipped, so one bad asset does not stop the
                    // rest.
                    continue;
                }
            }

        }
        
        private void PreloadContent()
        {
            for (int i = 0; i < wildcards.Count; i++)
            {
                // extract asined definitions from wildcards according to folder name
                string folder_name = Path.GetDirectoryName(wildcards[i]);

                // Folder names must match exactly, so wildcards in other folders, or in nested
                // folders such as "Models/Cars", load nothing.
                if (folder_name == "Effect")
                {
                    PreloadContent<Effect>(wildcards[i]);
                }
                else if (folder_name == "Models")
                {
                    PreloadContent<Model>(wildcards[i]);
                }
                else if (folder_name == "Textures")
                {
                    PreloadContent<Texture>(wildcards[i]);
                }
                else if (folder_name == "Tracks")
                {
                    PreloadContent<SceneModel>(wildcards[i]);
                }
            }
        }

        /// <summary>
        /// Loading thread main function
        /// </summary>
        private void ThreadMain()
        {
            // Pins the loader to one fixed hardware thread before loading. When PreloadContent
            // returns, the thread clears its own field, and that signals completion.
            Thread.CurrentThread.SetProcessorAffinity(new int[] {5});

            // perform task
            PreloadContent();

            // finish thread
            thread = null;
        }
        #endregion

        /// <summary>
        /// Preload all loadable cotnent from specified content directory
        /// </summary>
        /// <param name="multithread"></param>
        /// <param name="i_wildcards"></param>
        public void PreloadContent(bool multithread, List<string> i_wildcards)
        {
            // setup parameters
            WaitFinishEvent();
            // Waits first so that a running load is not reading wildcards while the list is
            // replaced.
            wildcards = i_wildcards;

            // With multithread false, the load runs synchronously and thread stays null, so
            // HasFinished reports true as soon as this call returns.
            if (multithread)
            {
                thread = new Thread(ThreadMain);
                thread.Name = "Loading Thread";
                thread.Priority = ThreadPriority.Lowest;

                // Aborts the loader if the game exits mid-load. Each multithreaded call adds
                // another such handler.
                Globals.game.Exiting += delegate(object sender, EventArgs e)
                {
                    // finish thread if applicable
                    Thread loading = thread;
                    if (loading != null)
                        loading.Abort();
                };

                thread.Start();
            }
            else
                PreloadContent();
        }

        /// <summary>
        /// Returns true if preloader thread has finished.
        /// </summary>
        /// <returns></returns>
        public bool HasFinished()
        {
            // Also true before any load has started.
            return thread == null;
        }

        /// <summary>
        /// Blocks the caller, polling every 66 ms, until the loading thread clears its field.
        /// </summary>
        public void WaitFinishEvent()
        {
            // wait until thread finishes
            while (thread != null)
                Thread.Sleep(66);
        }
    }
}
