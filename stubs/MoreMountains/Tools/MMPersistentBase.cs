// Stand-in for MoreMountains.Tools.MMPersistentBase (MoreMountains Tools): base of the components that the
// persistence manager saves; holds a guid made unique within the scene.
using System;
using System.Linq;
using UnityEngine;

namespace MoreMountains.Tools
{
    public abstract class MMPersistentBase : MonoBehaviour, IMMPersistent
    {
        [Tooltip("whether or not this object should be saved")]
        public bool SaveActive = true;

        [Tooltip("the unique id of this object, used to store and retrieve its data")]
        [MMReadOnly]
        [SerializeField]
        protected string _guid;

        public virtual string GetGuid()
        {
            return _guid;
        }

        public virtual void SetGuid(string newGUID)
        {
            _guid = newGUID;
        }

        /// <summary>Returns the state of this object as a string.</summary>
        public virtual string OnSave()
        {
            return string.Empty;
        }

        /// <summary>Restores the state of this object from the string OnSave produced.</summary>
        public virtual void OnLoad(string data)
        {
        }

        public virtual bool ShouldBeSaved()
        {
            return SaveActive;
        }

        protected virtual void OnValidate()
        {
            ValidateGuid();
        }

        /// <summary>Gives the object a new guid (scene, name and a random part) when it has none or shares it with
        /// another persistent object of the scene.</summary>
        public virtual void ValidateGuid()
        {
            if (string.IsNullOrEmpty(_guid)
                || FindObjectsOfType<MonoBehaviour>(true).OfType<IMMPersistent>().Count(p => p.GetGuid() == _guid) > 1)
            {
                _guid = gameObject.scene.name + "-" + gameObject.name + "-" + Guid.NewGuid();
            }
        }
    }
}
