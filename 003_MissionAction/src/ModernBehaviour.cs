/*
 * Base component that lazily caches the Renderer, SpriteRenderer and Animator on its own game
 * object. Each getter calls GetComponent only while its cache compares equal to null, so a missing
 * component is looked up again on every access.
 */
using UnityEngine;

namespace CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;

public class ModernBehaviour : MonoBehaviour
{
	private Renderer _rend;
	public Renderer Renderer
	{
			get
			{
					if (_rend == null)
					{
							_rend = GetComponent<Renderer>();
					}
					return _rend;
			}
	}

	private SpriteRenderer _SpriteRenderer;
	public SpriteRenderer SpriteRenderer
	{
			get
			{
					if (_SpriteRenderer == null)
					{
							_SpriteRenderer = GetComponent<SpriteRenderer>();
					}
					return _SpriteRenderer;
			}
	}

	private Animator _Animator;
	public Animator Animator
	{
			get
			{
					if (_Animator == null)
					{
							_Animator = GetComponent<Animator>();
					}
					return _Animator;
			}
	}
}
