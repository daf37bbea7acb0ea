using UnityEngine;
using System.Collections;

public class OwnFogOfWarManager : MonoBehaviour
{

	[SerializeField]
	private int _textureSize = 256;
	public float updateTime;
	[SerializeField]
	public	Color _fogOfWarColor;
	public	int borderRadius;
	[SerializeField]
	public	Color borderColor;
	Color clearColor = new Color(0,0,0,0);
	[SerializeField]
	private	LayerMask _fogOfWarLayer;
	private	Texture2D _texture;
	private	Color[] _pixels;
	private	System.Collections.Generic.List<Revealer> _revealers;
	private	int _pixelsPerUnit;
	private	Vector2 _centerPixel;
	private	static OwnFogOfWarManager _instance;
	public static OwnFogOfWarManager Instance 
	{
		get { return _instance; }
	}
	
	private float nextUpdate;
	private bool updatingRevealers;

	void Awake()
	{
		_instance = this;
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.LinuxPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsEditor)
		{
			// Desktop players and the Windows editor double the resolution, e.g. 256 to 512; must
			// run before the texture is created.
			_textureSize = _textureSize * 2;	
		}

		var meshRenderer = GetComponent<Renderer>();
		
		meshRenderer.sortingLayerName = "FogOfWar";
		
		
		meshRenderer.sortingOrder = -1;

		Material material = null;
		if (meshRenderer != null)
			material = meshRenderer.material;
		if(material == null)
		{
			Debug.LogError("Material for Fog Of War not found!");
			return;
		}
		
		// Setup the texture that will define our fog of war

		_texture = new Texture2D(_textureSize, _textureSize, TextureFormat.RGBA32, false);

		_texture.wrapMode = TextureWrapMode.Clamp;
		_pixels = _texture.GetPixels();
		ClearPixels();
		material.mainTexture = _texture;


		_revealers = new System.Collections.Generic.List<Revealer>();

		// Only x scale is used, so scale the fog evenly; e.g. 512 pixels over scale 20 gives 26
		// per unit.
		_pixelsPerUnit = Mathf.RoundToInt(_textureSize / transform.lossyScale.x);

		_centerPixel = new Vector2(_textureSize * 0.5f, _textureSize * 0.5f);

	}
	
	void Update()
	{
		// Time.time stops at time scale zero, so the fog is not redrawn while paused.
		if (Time.time < nextUpdate)
			return;
		nextUpdate = Time.time + updateTime;
		UpdateFOW();
	}
	
	
	public void UpdateFOW()
	{
		// Update the fog of war	

		if(!updatingRevealers)
			StartCoroutine(UpdateRevealerCircleColors());		
	}
	
	public void RegisterRevealer(Revealer revealer)
	{
		if(!_revealers.Contains(revealer))
		_revealers.Add(revealer);
	}
	public void UnRegisterRevealer(Revealer revealer)
	{
		_revealers.Remove(revealer);
	}
	
	private void ClearPixels()
	{
		for(var i=0; i < _pixels.Length; i++)
		{
			_pixels[i] = _fogOfWarColor;
		}
	}
	
	
	// Create a circle and set the pixels inside to clear	
	private void CreateCircle(int originX, int originY, int radius)
	{
		// Radius is in world units, border in pixels: radius 3 at 26 per unit gives 78, border 4
		// extends the ring to 82.
		var r = (radius * _pixelsPerUnit);
		var sqrRadius = r * r;
		var sqrBorder = (r + borderRadius) * (r + borderRadius);
		for (int y = -r - borderRadius; y <= r + borderRadius; y++)
		{
			var ySqr = y*y;
			for (int x=-r - borderRadius; x <= r + borderRadius; x++)
			{
				// Columns past the left or right edge are skipped, so the circle never wraps into the next row.
				if (originX + x < 0 || originX + x >= _textureSize)
					continue;
				var distance = x*x+ySqr;
				if (distance < sqrRadius)
				{
					var pos = (originY + y)*_textureSize+originX+x;
					// Check if inside array to avoid errors
					if(pos < _pixels.Length && pos >= 0)
					{
							_pixels[pos] = clearColor;
					}
				}
				else if(distance < sqrBorder)
				{
					var pos = (originY + y)*_textureSize+originX+x;
					// Check if inside array to avoid errors
					if(pos < _pixels.Length && pos >= 0)
					{
						// Border only covers fog, never a cleared area of another revealer.
						if(_pixels[pos] == _fogOfWarColor)
							_pixels[pos] = borderColor;
					}
				}
				
			}
		}
	}
	
	/// <summary>
	/// Each pass restarts from full fog and uploads only at the end, so partial passes never show.
	/// </summary>
	IEnumerator UpdateRevealerCircleColors()
	{
		// Set all pixel to dark fog of war
		ClearPixels();
		
		updatingRevealers = true;
		var revealerCounter = _revealers.Count;
		
		// Batches are an eighth of the revealers, at least 3; e.g. 40 revealers run 5 per frame.
		revealerCounter /= 8;
		
		if(revealerCounter < 3)
			revealerCounter = 3;


		var loopCounter = 0;
		// Light up the areas that need to be visible
		for (var i = 0; i < _revealers.Count ; i++ )
		{
			// Convert world pos to screen coordinates
			var screenPoint = Camera.main.WorldToScreenPoint(_revealers[i].transform.position);
			// Shoot a ray through the screen
			var ray = Camera.main.ScreenPointToRay(screenPoint);
			
			var hit = new RaycastHit();
			// Raycast toward the fog of war using the layer
			if (Physics.Raycast(ray, out hit, 1000, _fogOfWarLayer.value))
			{
				// Get the local position
				var loc = hit.point - transform.position;
				// Calculate pixel position
				var xPixel = Mathf.RoundToInt(loc.x * _pixelsPerUnit + _centerPixel.x);
				// Offset (2, -1) at 26 per unit on a 512 texture gives pixel (308, 230).
				var yPixel = Mathf.RoundToInt(loc.y * _pixelsPerUnit + _centerPixel.y);
				// Create the circle
				CreateCircle(xPixel, yPixel, _revealers[i].radius);
			}
			
			loopCounter++;

			if(loopCounter >= revealerCounter)
			{
				loopCounter = 0;
				yield return new WaitForEndOfFrame();
			}
				
		}
		
		// Apply the new pixels
		_texture.SetPixels(_pixels);
		_texture.Apply(false);
		updatingRevealers = false;
	}
	
	
}
