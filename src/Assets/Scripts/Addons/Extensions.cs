/*
 * Extension helpers for the file system and the Unity scene hierarchy. One makes sure a directory
 * exists and is empty, and the other searches a transform's descendants depth-first for a child
 * with a given name.
 */
using System.IO;
using UnityEngine;

namespace Assets.Scripts.Addons
{
    public static class Extensions
    {
        /// <summary>
        /// Deletes the files and subdirectories but keeps the directory itself. A missing directory
        /// is created instead, so either way the directory ends up existing and empty.
        /// </summary>
        public static void EmptyDirectory(this DirectoryInfo directory)
        {
            if (Directory.Exists(directory.FullName))
            {
                foreach (FileInfo file in directory.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo subDirectory in directory.GetDirectories())
                {
                    subDirectory.Delete(true);
                }
            }
            else
            {
                Directory.CreateDirectory(directory.FullName);
            }
        }

        /// <summary>
        /// Searches depth-first in child order, and the parent itself is never compared. Returns
        /// the first match, or null when nothing matches or the parent has no children.
        /// </summary>
        public static Transform RecursiveFindChild(this Transform parent, string childName)
        {
            Transform tran = null;
            for (int i = 0; i < parent.childCount; i++)
            {
                tran = parent.GetChild(i);
                if (tran.name == childName)
                {
                    break;
                }
                else
                {
                    tran = tran.RecursiveFindChild(childName);
                    if (tran != null)
                    {
                        break;
                    }
                }
            }
            return tran;
        }
    }
}
