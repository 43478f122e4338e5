/*
 * Declares an object whose rectangle can be read and replaced.
 */
using UnityEngine;

public interface IEditableRectangle {
  Rect rect { get; set; }
}
