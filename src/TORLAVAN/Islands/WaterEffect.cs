/*
 * Animates a water mesh by setting each vertex height to scrolling Perlin noise, about 24 times
 * per second, only while the renderer is visible and the static enableEffect flag is on. Start
 * caches the mesh and its original vertices; the coroutine then rewrites heights from those
 * originals each tick.
 */
using System.Collections;
using UnityEngine;

namespace TORLAVAN.Islands
{
	public class WaterEffect : MonoBehaviour
	{
		private Mesh _mesh;
		private Vector3[] _vertices;
		private Vector3[] _vertices2;
		private Renderer _renderer;
		private int _vl;
		private Vector3 _position;

		public static bool enableEffect = true;

		protected void Start()
		{
			_renderer = GetComponent<Renderer>();

			MeshFilter meshFilter = GetComponent<MeshFilter>();
			if (meshFilter != null)
			{
				// MeshFilter.mesh gives this object its own mesh copy, so the deformation doesn't
				// alter the shared asset.
				_mesh = meshFilter.mesh;
			}
			else
			{
				SkinnedMeshRenderer skinMesh = GetComponent<SkinnedMeshRenderer>();
				_mesh = skinMesh.sharedMesh;
			}
			_vertices = _mesh.vertices;
			_vertices2 = new Vector3[_vertices.Length];
			_position = transform.position;

			_vl = _vertices.Length;

			StartCoroutine(RoutineWaves());
		}

		public void UpdateWater()
		{
			if (_vertices2 == null) return;

			float t = (Time.time * 0.4f);

			for (var i = 0; i < _vl; i++)
			{
				Vector3 v = _vertices[i];
				// Sampling in world X/Z plus time makes adjacent water objects' noise line up and
				// drift diagonally; heights land roughly between 0 and 1.
				float perlinHeight = Mathf.PerlinNoise(_position.x + v.x + t,
											   _position.z + v.z + t);
				_vertices2[i] = new Vector3(v.x, perlinHeight, v.z);
			}
			_mesh.vertices = _vertices2;
			// Normals are recomputed so lighting follows the new heights.
			_mesh.RecalculateNormals();
		}

		private IEnumerator RoutineWaves()
		{
			float tenthSecond = 1 / 24.0f;
			while (true)
			{
				if (_renderer.isVisible && enableEffect)
				{
					gameObject.name = "Rendererd";
					UpdateWater();
				}
				else
				{
					gameObject.name = "Skipped";
				}
				// Waits at least 1/24 s of scaled game time per tick, yielding one frame at a
				// time.
				float stopTime = Time.time + tenthSecond;
				while (Time.time < stopTime)
				{
					yield return null;
				}
			}
		}
	}
}
