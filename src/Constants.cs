/*
 * Holds a layer mask selecting only the default physics layer.
 */
using UnityEngine;

public class Constants {
	public static int DEFAULT_LAYER_MASK = (1 << LayerMask.NameToLayer(Layers.DEFAULT));
}
