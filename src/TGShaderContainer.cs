/*
 * Component keeping a serialized list of Shader references on an object.
 */
using System.Collections.Generic;
using UnityEngine;

public class TGShaderContainer : MonoBehaviour
{
	public List<Shader> shaders = new List<Shader>();
}
