// Stand-in for MoreMountains.Tools.MMAnimatorExtensions (MoreMountains Tools): sets animator parameters only when
// they are among the parameters the animator is known to have (a set of parameter hashes).
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMAnimatorExtensions
    {
        /// <summary>Sets a bool parameter if it exists; returns whether it was set.</summary>
        public static bool UpdateAnimatorBool(this Animator animator, int parameter, bool value, HashSet<int> parameterList, bool performSanityCheck = true)
        {
            if (!CanSet(animator, parameter, parameterList, performSanityCheck))
            {
                return false;
            }
            animator.SetBool(parameter, value);
            return true;
        }

        /// <summary>Sets a float parameter if it exists; returns whether it was set.</summary>
        public static bool UpdateAnimatorFloat(this Animator animator, int parameter, float value, HashSet<int> parameterList, bool performSanityCheck = true)
        {
            if (!CanSet(animator, parameter, parameterList, performSanityCheck))
            {
                return false;
            }
            animator.SetFloat(parameter, value);
            return true;
        }

        /// <summary>Sets an integer parameter if it exists; returns whether it was set.</summary>
        public static bool UpdateAnimatorInteger(this Animator animator, int parameter, int value, HashSet<int> parameterList, bool performSanityCheck = true)
        {
            if (!CanSet(animator, parameter, parameterList, performSanityCheck))
            {
                return false;
            }
            animator.SetInteger(parameter, value);
            return true;
        }

        /// <summary>Sets a trigger if it exists; returns whether it was set.</summary>
        public static bool SetAnimatorTrigger(this Animator animator, int parameter, HashSet<int> parameterList, bool performSanityCheck = true)
        {
            if (!CanSet(animator, parameter, parameterList, performSanityCheck))
            {
                return false;
            }
            animator.SetTrigger(parameter);
            return true;
        }

        private static bool CanSet(Animator animator, int parameter, HashSet<int> parameterList, bool performSanityCheck)
        {
            if (animator == null)
            {
                return false;
            }
            if (parameterList == null)
            {
                return !performSanityCheck;
            }
            return parameterList.Contains(parameter);
        }
    }
}
