/*
 * Stores tuning values for sliding surfaces and a list that pairs direction assets with movement
 * vectors. On its first call, GetSurfaceDirection builds a dictionary from that list and answers
 * every later lookup from it. An unknown direction falls back to the first list entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _16BitRemnants.Scripts.SlidingSurface
{
    [CreateAssetMenu(fileName = "SurfaceSettings", menuName = "ScriptableObjects/Surface/Settings")]
    public class SlidingSurfaceSettingsSO : ScriptableObject
    {
        public float speed;
        public float minHorInputLimit;
        public float minVerInputLimit;
        public float horizontalInputLimit;
        public float verticalInputLimit;
        public float wallInputLimitVer;
        public float wallInputLimitHor;
        public List<SurfaceData> directions;
        
        /// <summary>
        /// Built once, so edits to directions made after the first lookup are not seen.
        /// </summary>
        private Dictionary<SurfaceDirectionSO, SurfaceData> _surfaceDataMap;

        public SurfaceData GetSurfaceDirection(SurfaceDirectionSO surfaceData)
        {
            SurfaceData newSurfaceData = null;
            
            if (_surfaceDataMap == null)
            {
                _surfaceDataMap = new Dictionary<SurfaceDirectionSO, SurfaceData>();

                foreach (SurfaceData direction in directions)
                {
                    // Two entries with the same direction make Add throw.
                    _surfaceDataMap.Add(direction.direction, direction);
                }
            }
            
            if (_surfaceDataMap.ContainsKey(surfaceData))
            {
                newSurfaceData = _surfaceDataMap[surfaceData];
            }
            else
            {
                // An empty list makes this index throw.
                newSurfaceData = directions[0];
            }

            return newSurfaceData;
        }
    }

    [Serializable]
    public class SurfaceData
    {
        public SurfaceDirectionSO direction;
        public Vector2 movementDirection;
    }
}
