/*
 * Pushes the color field into the renderer's material whenever it changes, in both edit and play
 * mode. CreateInstance picks a private clone or the shared material and assigns it, and Update
 * writes "_Color" only when color differs from the last value written.
 */
using UnityEngine;

[ExecuteInEditMode, RequireComponent (typeof(Renderer))]
public class MaterialColorController : MonoBehaviour {
	public bool createUniqueInstance;
	public Color color;
	public Material material;

	private Color _lastColor;
	private Material _instance;
	private Renderer _renderer;

	protected void Start()
	{
		_renderer = GetComponent<Renderer>();
		CreateInstance();
	}

	protected void OnEnable()
	{
		_renderer = GetComponent<Renderer>();
		CreateInstance();
	}

	protected void OnDisable()
	{
		CreateInstance();
	}

	protected void Update()
	{
		if(material == null)
		{
			return;
		}

		if(Application.isEditor && !Application.isPlaying)
		{
			CreateInstance();
		}

		if(color == _lastColor)
		{
			return;
		}

		_instance.SetColor("_Color", color);

		_lastColor = color;
	}

	private void CreateInstance()
	{
		if(createUniqueInstance)
		{
			// An existing clone is reused, so the copy is made once rather than on every call.
			if(_instance != null && _instance != material)
			{
				return;
			}

			_instance = Instantiate(material) as Material;
		}
		else
		{
			if(_instance != material)
			{
				if(_instance != null)
				{
					// Destroy is not allowed outside play mode, hence DestroyImmediate.
					if(Application.isEditor && !Application.isPlaying)
					{
						DestroyImmediate(_instance);
					}
					else
					{
						Destroy(_instance);
					}
				}

				_instance = material;
			}
		}

		if(Application.isEditor && !Application.isPlaying)
		{
			_renderer.sharedMaterial = _instance;
		}
		else
		{
			_renderer.material = _instance;
		} 
	}
}
