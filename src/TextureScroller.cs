/*
 * Animates a material. A positive scrollSpeed scrolls the texture vertically with a slow Perlin
 * sideways drift. Otherwise the object bobs on z around its starting height and the texture offset
 * and scale wobble with noise.
 */
using UnityEngine;

public class TextureScroller : MonoBehaviour
{
	public float scrollSpeed = 0.2f;

	public float heightDelta = 0.2f;
	public float heightSpeed = 0.7f;
	private Material myMat;
	private float middleZ;

	private void Update()
	{
		if (scrollSpeed > 0f)
		{
			float wiggle = Mathf.PerlinNoise(Time.time * 0.1f, 0f);
			myMat.mainTextureOffset = new Vector2(wiggle * 0.4f, scrollSpeed * Time.time);
		}
		else
		{
			float zd = middleZ + Mathf.Sin(Time.time * heightSpeed) * heightDelta;
			transform.position = new Vector3(transform.position.x, transform.position.y, zd);

			float wiggle = Mathf.PerlinNoise(Time.time * 0.1f, 10f + zd);
			float wiggle2 = Mathf.PerlinNoise(Time.time * 0.13f, 57f - zd);
			
			myMat.mainTextureOffset = new Vector2(-0.1f + wiggle * 0.15f, wiggle2 * 0.15f);
			myMat.mainTextureScale = new Vector2(2f + wiggle2 * 0.1f, 2f + wiggle * 0.1f);
		}
	}

	void Awake()
	{
		// The per-renderer material, so offset changes affect only this object.
		myMat = GetComponent<MeshRenderer>().material;
		middleZ = transform.position.z;
	}
}
