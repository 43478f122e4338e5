using UnityEngine;
using System;

// Shows a field greyed out in the inspector.
[AttributeUsage(AttributeTargets.Field)]
public class InspectorReadOnlyAttribute : PropertyAttribute {
}
