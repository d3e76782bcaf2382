/*
 * Serializable holder for one Texture2D field named undoTex.
 */
using UnityEngine;
using System;

[System.Serializable]
public class MaskPainterUndo
{
	public Texture2D undoTex;
}
