/*
 * Keeps a map from an integer store key to how many times that app has been displayed, saved in
 * isolated storage. Each instance reads the whole map from the file when it is built and writes
 * the whole map back after every increment. Separate instances therefore see each other's changes
 * only through the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace Beldarex.Controllers
{
    internal class BeldarexFeaturedAppDBManager
    {
        /// <summary>
        /// Together these give the path "beldarex/featuredAppDictionary" inside the application's
        /// isolated store.
        /// </summary>
        private const string SaveDir = "beldarex/";
        private const string SaveFile = "featuredAppDictionary";
        private Dictionary<int,int> featuredAppDictionary;

        internal BeldarexFeaturedAppDBManager ()
        {
            // load the dictionary
            this.Load ();
        }

        internal void IncrementDisplayedCountForStoreID (int storeID)
        {
            // increment if object exists, else create
            if (featuredAppDictionary.ContainsKey (storeID))
            {
                featuredAppDictionary[storeID] = featuredAppDictionary [storeID] + 1;
            }
            else
            {
                // A new ID is stored as 1: its first display counts.
                featuredAppDictionary.Add (storeID, 1);  
            }

            // save the dictionary
            this.Save ();
        }

        /// <summary>
        /// Unknown keys read as 0, which callers compare against the display cap.
        /// </summary>
        internal int GetDisplayedCountForStoreID (int storeID)
        {
            int count = 0;
            if (featuredAppDictionary.ContainsKey (storeID))
            {
                count = featuredAppDictionary [storeID];
            }
            return count;
        }

        private void Save ()
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // For "beldarex/" this gives "beldarex". The folder must exist before the file can
                // be opened in it.
                string dirName = System.IO.Path.GetDirectoryName (SaveDir);
                if (!string.IsNullOrEmpty (dirName) && !userStore.DirectoryExists (dirName))
                {
                    userStore.CreateDirectory (dirName);
                }

                // FileMode.Create truncates any earlier file, so after a save the file holds
                // exactly the current map.
                using (IsolatedStorageFileStream writeFile = userStore.OpenFile (SaveDir + SaveFile, System.IO.FileMode.Create))
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter (writeFile))
                    {
                        // The format is a 32-bit entry count followed by key and value pairs of
                        // 32-bit integers. A map holding one entry takes 4 + 8 = 12 bytes.
                        binaryWriter.Write (featuredAppDictionary.Count);
                        
                        foreach (KeyValuePair<int,int> item in featuredAppDictionary)
                        {
                            binaryWriter.Write (item.Key);
                            binaryWriter.Write (item.Value);                            
                        }
                    }
                }
            }
        }

        private void Load ()
        {
            // initialize
            featuredAppDictionary = new Dictionary<int, int> ();

            // load the dictionary
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // No file, or no folder yet, leaves the map empty, so every key starts at 0.
                if (userStore.FileExists (SaveDir + SaveFile))
                {
                    using (IsolatedStorageFileStream readFile = userStore.OpenFile (SaveDir + SaveFile, System.IO.FileMode.Open))
                    {
                        using (BinaryReader binaryReader = new BinaryReader (readFile))
                        {
                            int count = binaryReader.ReadInt32();
                            
                            for (int i=0; i<count; i++)
                            {
                                // C# evaluates arguments left to right, so the key is read before
                                // the value, matching the order Save writes them. A file cut short
                                // makes ReadInt32 throw EndOfStreamException.
                                this.featuredAppDictionary.Add (binaryReader.ReadInt32(), binaryReader.ReadInt32());   
                            }
                        }
                    }
                }
            }
        }
    }
}
