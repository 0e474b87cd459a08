/*
 * Empty marker attribute that may be applied only to classes.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class PrimaryObject : Attribute
{
}
