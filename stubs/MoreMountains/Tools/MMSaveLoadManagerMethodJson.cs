// Stand-in for MoreMountains.Tools.MMSaveLoadManagerMethodJson (MoreMountains Tools, as extended by the game): the
// file access of the JSON saves with a write cache: reads are served from the cache, writes go to disk at once or,
// inside BeginBatch/EndBatch, when the batch ends or FlushPendingWrites runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMSaveLoadManagerMethodJson
    {
        private static readonly Dictionary<string, string> _cache = new Dictionary<string, string>();
        private static readonly HashSet<string> _pendingWrites = new HashSet<string>();
        private static int _batchDepth;

        static MMSaveLoadManagerMethodJson()
        {
            Engine.Restarted += () =>
            {
                _cache.Clear();
                _pendingWrites.Clear();
                _batchDepth = 0;
            };
        }

        /// <summary>Starts a batch: writes stay in the cache until the outermost EndBatch.</summary>
        public static void BeginBatch()
        {
            _batchDepth++;
        }

        /// <summary>Ends a batch; the outermost one writes the pending files.</summary>
        public static void EndBatch()
        {
            if (_batchDepth > 0)
            {
                _batchDepth--;
            }
            if (_batchDepth == 0)
            {
                FlushPendingWrites();
            }
        }

        /// <summary>Writes every pending file now.</summary>
        public static void FlushPendingWrites()
        {
            foreach (string path in _pendingWrites.ToList())
            {
                if (_cache.TryGetValue(path, out string content))
                {
                    WriteFile(path, content);
                }
            }
            _pendingWrites.Clear();
        }

        /// <summary>Drops the read cache so the next reads come from disk again; pending writes are written first.</summary>
        public static void ReloadCache()
        {
            FlushPendingWrites();
            _cache.Clear();
        }

        /// <summary>Forgets everything cached (for a change of account); pending writes are written first.</summary>
        public static void InvalidateCache()
        {
            FlushPendingWrites();
            _cache.Clear();
            _batchDepth = 0;
        }

        internal static void Write(string path, string content)
        {
            _cache[path] = content;
            if (_batchDepth > 0)
            {
                _pendingWrites.Add(path);
            }
            else
            {
                _pendingWrites.Remove(path);
                WriteFile(path, content);
            }
        }

        internal static string Read(string path)
        {
            if (_cache.TryGetValue(path, out string cached))
            {
                return cached;
            }
            if (!File.Exists(path))
            {
                return null;
            }
            string content = File.ReadAllText(path);
            _cache[path] = content;
            return content;
        }

        internal static void Delete(string path)
        {
            _cache.Remove(path);
            _pendingWrites.Remove(path);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        internal static void DeleteFolder(string folderPath)
        {
            foreach (string key in _cache.Keys.Where(k => k.StartsWith(folderPath, StringComparison.Ordinal)).ToList())
            {
                _cache.Remove(key);
                _pendingWrites.Remove(key);
            }
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, true);
            }
        }

        private static void WriteFile(string path, string content)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllText(path, content);
        }
    }
}
