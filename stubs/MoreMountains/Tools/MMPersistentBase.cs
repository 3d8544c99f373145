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

        /// <summary>Creates a new guid from the scene, the object's name and a random part.</summary>
        public virtual string GenerateGuid()
        {
            string newGuid = gameObject.scene.name + "-" + gameObject.name + "-" + Guid.NewGuid();
            SetGuid(newGuid);
            return newGuid;
        }

        /// <summary>Whether no other persistent object of the scene holds this guid.</summary>
        public virtual bool GuidIsUnique(string guid)
        {
            return FindObjectsOfType<MonoBehaviour>(true)
                .OfType<IMMPersistent>()
                .Count(p => p.GetGuid() == guid) <= 1;
        }

        /// <summary>Gives the object a guid when it has none or shares it with another object.</summary>
        public virtual void ValidateGuid()
        {
            int guard = 0;
            while ((string.IsNullOrEmpty(_guid) || !GuidIsUnique(_guid)) && guard < 1000)
            {
                GenerateGuid();
                guard++;
            }
        }
    }
}
