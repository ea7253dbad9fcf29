/*
 * Evaluates the cubic a + b·u + c·u² + d·u³ in Horner's nested form.
 */
using UnityEngine;

public class Cubic
{
		float a, b, c, d;

		public Cubic (float a, float b, float c, float d)
		{
				this.a = a;
				this.b = b;
				this.c = c;
				this.d = d;
				
		}

		public float eval (float u)
		{
				return ((((d * u) + c) * u) + b) * u + a;
		}
}
