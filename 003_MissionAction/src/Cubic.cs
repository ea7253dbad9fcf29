/*
 * Evaluates the cubic a + b·u + c·u² + d·u³ in Horner form, with coefficients fixed at
 * construction.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip ()]

public class Cubic
{
	private float a, b, c, d;

	public Cubic(float a, float b, float c, float d)
	{
		this.a = a;
		this.b = b;
		this.c = c;
		this.d = d;
	}
		
	public float eval(float u)
	{
		return (((d*u + c)*u + b)*u + a);
	}
}
