/*
 * Provides easing curves that map a progress value k, normally from 0 to 1, to eased progress.
 * Each nested class holds one curve family: In starts slow, Out ends slow, and InOut doubles k and
 * runs the In shape on the first half and the mirrored Out shape on the second. Back and Elastic
 * overshoot outside 0 to 1 on purpose.
 */
using UnityEngine;

public class Easing {
  public static float Linear(float k) {
    return k;
  }

  public class Quadratic {
    public static float In(float k) {
      return k * k;
    }

    public static float Out(float k) 
    {
      return k * (2f - k);
    }

    /// <summary>
    /// The prefix --k is applied before the multiplication reads k again. Example: k=0.25 doubles
    /// to 0.5 and returns 0.125, while k=0.75 doubles to 1.5, drops to 0.5 and returns
    /// -0.5*(0.5*-1.5-1)=0.875.
    /// </summary>
    public static float InOut(float k) {
      if ((k *= 2f) < 1f)
        return 0.5f * k * k;
      return -0.5f * (--k * (k - 2f) - 1f);
    }
  }

  public class Cubic {
    public static float In(float k) {
      return k * k * k;
    }

    public static float Out(float k) {
      // Shifts k to k-1, cubes it and adds 1, so k=0.5 gives 1-0.125=0.875.
      return 1f + (--k) * k * k;
    }

    public static float InOut(float k) {
      if ((k *= 2f) < 1f)
        return 0.5f * k * k * k;
      return 0.5f * ((k -= 2f) * k * k + 2f);
    }
  }

  public class Quartic {
    public static float In(float k) {
      return k * k * k * k;
    }

    public static float Out(float k) {
      return 1f - (--k) * k * k * k;
    }

    public static float InOut(float k) {
      if ((k *= 2f) < 1f)
        return 0.5f * k * k * k * k;
      return -0.5f * ((k -= 2f) * k * k * k - 2f);
    }
  }

  public class Quintic {
    public static float In(float k) {
      return k * k * k * k * k;
    }

    public static float Out(float k) {
      return 1f + (--k) * k * k * k * k;
    }

    public static float InOut(float k) {
      if ((k *= 2f) < 1f)
        return 0.5f * k * k * k * k * k;
      return 0.5f * ((k -= 2f) * k * k * k * k + 2f);
    }
  }

  public class Sinusoidal {
    public static float In(float k) {
      return 1f - Mathf.Cos(k * Mathf.PI / 2f);
    }

    public static float Out(float k) {
      return Mathf.Sin(k * Mathf.PI / 2f);
    }

    public static float InOut(float k) {
      return 0.5f * (1f - Mathf.Cos(Mathf.PI * k));
    }
  }

  public class Exponential {
    public static float In(float k) {
      // 1024^(k-1) equals 2^(10(k-1)), so k=0.5 gives 1/32=0.03125. The k==0 guard is needed
      // because 1024^-1 is not exactly 0.
      return k == 0f ? 0f : Mathf.Pow(1024f, k - 1f);
    }

    public static float Out(float k) {
      // Without the guard, k=1 would give 1-2^-10, about 0.999, instead of landing exactly on 1.
      return k == 1f ? 1f : 1f - Mathf.Pow(2f, -10f * k);
    }

    public static float InOut(float k) {
      if (k == 0f) return 0f;
      if (k == 1f) return 1f;
      if ((k *= 2f) < 1f)
        return 0.5f * Mathf.Pow(1024f, k - 1f);
      return 0.5f * (-Mathf.Pow(2f, -10f * (k - 1f)) + 2f);
    }
  }

  public class Circular {
    public static float In(float k) {
      return 1f - Mathf.Sqrt(1f - k * k);
    }

    public static float Out(float k) {
      return Mathf.Sqrt(1f - (--k) * k);
    }

    public static float InOut(float k) {
      if ((k *= 2f) < 1f)
        return -0.5f * (Mathf.Sqrt(1f - k * k) - 1);
      return 0.5f * (Mathf.Sqrt(1f - (k -= 2f) * k) + 1);
    }
  }

  public class Elastic {
    public static float In(float k) {
      if (k == 0f) return 0f;
      if (k == 1f) return 1f;
      // A sine with period 0.4 and phase offset 0.1 inside a power-of-two envelope. The envelope
      // is 1 at k=1, so the wobble grows toward the end.
      return -(Mathf.Pow(2f, 10f * (k -= 1f)) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f));
    }

    public static float Out(float k) {
      if (k == 0f) return 0f;
      if (k == 1f) return 1f;
      return (Mathf.Pow(2f, -10f * k) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f) + 1f);
    }

    public static float InOut(float k) {
      if ((k *= 2f) < 1f) return -0.5f * (Mathf.Pow(2f, 10f * (k -= 1f)) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f));
      return (Mathf.Pow(2f, -10f * (k -= 1f)) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f) * 0.5f + 1f);
    }
  }

  public class Back {
    /// <summary>
    /// s2 is derived from s (about 2.5949) and gives the InOut variant a deeper overshoot.
    /// </summary>
    private static float s = 1.70158f;
    private static float s2 = s * 1.525f;
    public static float In(float k) {
      // Dips below zero before rising. Example: k=0.5 gives 0.25*(2.70158*0.5-1.70158), about
      // -0.0877.
      return k * k * ((s + 1f) * k - s);
    }

    public static float Out(float k) {
      return (k -= 1f) * k * ((s + 1f) * k + s) + 1f;
    }

    public static float InOut(float k) {
      if ((k *= 2f) < 1f)
        return 0.5f * (k * k * ((s2 + 1f) * k - s2));
      return 0.5f * ((k -= 2f) * k * ((s2 + 1f) * k + s2) + 2f);
    }
  }

  public class Bounce {
    public static float In(float k) {

      // Mirrors Out in both axes, so the bounces happen at the start.
      return 1f - Out(1f - k);
    }

    /// <summary>
    /// Four parabolic arcs with breakpoints at 1/2.75, 2/2.75 and 2.5/2.75. Since 7.5625 is 2.75
    /// squared, the first arc reaches exactly 1 at k=1/2.75. Example: k=0.5 falls in the second
    /// arc, 7.5625*(0.5-0.5455)^2+0.75, about 0.766.
    /// </summary>
    public static float Out(float k) {
      if (k < 1f / 2.75f) {

        return 7.5625f * k * k;

      } else if (k < 2f / 2.75f) {

        return 7.5625f * (k -= 1.5f / 2.75f) * k + 0.75f;

      } else if (k < 2.5f / 2.75f) {

        return 7.5625f * (k -= 2.25f / 2.75f) * k + 0.9375f;

      } else {

        return 7.5625f * (k -= 2.625f / 2.75f) * k + 0.984375f;

      }
    }

    public static float InOut(float k) {
      // Squeezes each half into 0.5 of output: In covers k below 0.5, and Out, shifted up by 0.5,
      // covers the rest.
      if (k < .5f) return In(k * 2f) * .5f;
      return Out(k * 2f - 1f) * .5f + .5f;
    }
  }
}
