// Stands in for the community "Perlin" noise class: 3D gradient noise, Noise(x, y, z) in -1..1.
using System;

public class Perlin
{
	int[] perm = new int[512];

	// A fixed shuffle, so every instance gives the same noise.
	public Perlin()
	{
		int[] p = new int[256];
		for (int i = 0; i < 256; i++) p[i] = i;
		uint s = 12345;
		for (int i = 255; i > 0; i--)
		{
			s = s * 1664525u + 1013904223u;
			int j = (int)((s >> 8) % (uint)(i + 1));
			int t = p[i]; p[i] = p[j]; p[j] = t;
		}
		for (int i = 0; i < 512; i++) perm[i] = p[i & 255];
	}

	static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }
	static float Lerp(float t, float a, float b) { return a + t * (b - a); }

	// Dot of the offset with one of twelve edge directions of a cube.
	static float Grad(int hash, float x, float y, float z)
	{
		int h = hash % 12;
		float u = h < 8 ? x : y;
		float v = h < 4 ? y : (h == 8 || h == 9 ? x : z);
		return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
	}

	public float Noise(float x, float y, float z)
	{
		int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y), zi = (int)Math.Floor(z);
		x -= xi; y -= yi; z -= zi;
		xi &= 255; yi &= 255; zi &= 255;
		float u = Fade(x), v = Fade(y), w = Fade(z);
		int a = perm[xi] + yi, aa = perm[a] + zi, ab = perm[a + 1] + zi;
		int b = perm[xi + 1] + yi, ba = perm[b] + zi, bb = perm[b + 1] + zi;
		float n = Lerp(w,
			Lerp(v, Lerp(u, Grad(perm[aa], x, y, z), Grad(perm[ba], x - 1, y, z)),
				Lerp(u, Grad(perm[ab], x, y - 1, z), Grad(perm[bb], x - 1, y - 1, z))),
			Lerp(v, Lerp(u, Grad(perm[aa + 1], x, y, z - 1), Grad(perm[ba + 1], x - 1, y, z - 1)),
				Lerp(u, Grad(perm[ab + 1], x, y - 1, z - 1), Grad(perm[bb + 1], x - 1, y - 1, z - 1))));
		return Math.Max(-1f, Math.Min(1f, n));
	}
}
