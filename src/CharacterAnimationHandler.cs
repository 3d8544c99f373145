/*
 * Lets other code drive this character's Animator through TopDownEngine's parameter helpers: a
 * caller registers a parameter name to get its hash, then pushes values by hash and type. Each
 * push first clears every layer weight and every parameter, so afterwards only the parameter just
 * written holds a non-default value.
 */
using System;
using MoreMountains.TopDownEngine;
using UnityEngine;
using MoreMountains.Tools;

public class CharacterAnimationHandler : CharacterAbility
{
    public virtual int RegisterAnimationParameterFromState(string animatorParameterName, AnimatorControllerParameterType animationType, int animatorParameterInt)
    {
        // The incoming animatorParameterInt is overwritten through the out argument; the returned
        // value is the registered hash callers should keep.
        RegisterAnimatorParameter(animatorParameterName, animationType, out animatorParameterInt);
        return animatorParameterInt;
    }

    public virtual void UpdateAnimationParameterFromState<T>(int animationParameterHash, AnimatorControllerParameterType animationType, T value)
    {
        if (_animator == null)
        {
            return;
        }

        // Clearing happens before the write, so setting two parameters in a row leaves only the
        // second one set.
        RestartAnimatorParameter();

        // Values go through System.Convert, so for Bool an int 1 becomes true and for Float a
        // double is narrowed; a value Convert can't handle throws. Trigger ignores value.
        switch (animationType)
        {
            case AnimatorControllerParameterType.Bool:
                _animator.UpdateAnimatorBool(animationParameterHash, Convert.ToBoolean(value), _character._animatorParameters, _character.RunAnimatorSanityChecks);
                break;
            case AnimatorControllerParameterType.Float:
                _animator.UpdateAnimatorFloat(animationParameterHash, Convert.ToSingle(value), _character._animatorParameters, _character.RunAnimatorSanityChecks);
                break;
            case AnimatorControllerParameterType.Int:
                _animator.UpdateAnimatorInteger(animationParameterHash, Convert.ToInt32(value), _character._animatorParameters, _character.RunAnimatorSanityChecks);
                break;
            case AnimatorControllerParameterType.Trigger:
                _animator.SetAnimatorTrigger(animationParameterHash, _character._animatorParameters, _character.RunAnimatorSanityChecks);
                break;
        }
    }

    public virtual void RestartAnimatorParameter()
    {
        if (_animator == null)
        {
            return;
        }

        int animationLayercount = _animator.layerCount;
        // Every layer weight, index 0 included, is set to 0.
        for (int i = 0; i < animationLayercount; i++) _animator.SetLayerWeight(i, 0);

        // Triggers are reset, bools set to false, and floats and ints set to 0, all matched by
        // name rather than by hash.
        foreach (AnimatorControllerParameter parameter in _animator.parameters)
        {
            switch (parameter.type)
            {
                case AnimatorControllerParameterType.Trigger:
                    _animator.ResetTrigger(parameter.name);
                    break;

                case AnimatorControllerParameterType.Bool:
                    _animator.SetBool(parameter.name, false);
                    break;

                case AnimatorControllerParameterType.Float:
                    _animator.SetFloat(parameter.name, 0f);
                    break;

                case AnimatorControllerParameterType.Int:
                    _animator.SetInteger(parameter.name, 0);
                    break;
            }
        }
    }
}
