/*
 * Exposes the IAnimatable behind an implementing object.
 */
using UnityEngine;

public interface IColorableAnimatable
{
    IAnimatable Animatable { get; }
}
