/*
 * Applies the saved grid quality at start. It reads the grid resolution from index 4 of
 * GameSaveInterface's graphic config and finds the first PC entry whose grid config matches. From
 * that entry it rescales the VectorGrid's line widths, size, scale and smoothing, and the camera's
 * distance and dead zone. The antialiasing, screen, anisotropy, vsync and texture fields are not
 * applied here.
 */
using UnityEngine;

public class GraphicManager : MonoBehaviour
{
	public enum FullScreen {
		Windows = 0,
		FullScreen	= 1,
		FullScreenWindowed = 2
	}
	public enum Antialiasing {
		None = 0,
		AA2X = 1,
		AA4X = 2,
		AA8X = 3
	}
	public enum AnisotropicLvl {
		None = 0,
		Low = 1,
		High = 2
	}
	public enum VSync {
		None = 0,
		EveryFrame = 1,
		Frame2 = 2
	}
	public enum TextureQuality {
		Low = 0,
		Medium = 1,
		High = 2,
		Ultra = 3
	}
	public enum SystemName {
		PC = 0,
		PSVita = 1
	}
	public enum GridResolution {
		Low = 0,
		Medium = 1,
		High = 2,
		Ultra = 3
	}

	/// <summary>
	/// Tuning for one grid resolution. The multipliers scale the current values, a zero position
	/// keeps the grid where it is, and a smoothGrid of 0 leaves smoothing unchanged.
	/// </summary>
	[System.Serializable] private class gridConfig {
		public GridResolution configFor;
		public float		ThickLineWidth;
		public float		ThinLineWidth;
		public float		percentGrid;
		public int			addGridWidth;
		public int			addGridHeight;
		public float		scaleMultiplier;
		public float        camDistance;
		public float        deltaXMultiplier;
		public float        deltaYMultiplier;
		public float        smoothGrid = 0;
        public Vector3      position = Vector3.zero;
	}
	[System.Serializable] private class GraphicConfig {
		public string				_ConfigName;
		public SystemName			sys;
		public gridConfig			_GridResolution;
		public Antialiasing			_Antialiasing;
		public FullScreen			_FullScreen;
		public AnisotropicLvl		_AnisotropicLevel;
		public VSync				_VSyncMode;
		public TextureQuality		_TextureQuality;
	}
	[SerializeField] private VectorGrid _vectorGrid;
	[SerializeField] private CameraFollow _camera;

	[SerializeField] private string		configName = "default";
	[SerializeField] private GraphicConfig[]	graphicConfigs = new GraphicConfig[1];

	// Use this for initialization
	void Start () {
		GridResolution gridRes = GetComponent<GameSaveInterface>().graphicConfig[4].grid;
		QualitySettings.softVegetation = false;

        SystemName sys = SystemName.PC;
        for (int i = 0 ; i < graphicConfigs.Length ; i ++)
        {
			if (graphicConfigs[i].sys == sys && graphicConfigs[i]._GridResolution.configFor == gridRes)
			{
                _vectorGrid.m_ThickLineWidth = graphicConfigs[i]._GridResolution.ThickLineWidth;
                _vectorGrid.m_ThinLineWidth = graphicConfigs[i]._GridResolution.ThinLineWidth;
				// smoothGrid divides grid width and height and multiplies scale and smoothing
				// factor. Example: width 100, smoothGrid 2, percentGrid 0.5 and addGridWidth 3
				// give (int)(100 × 0.5 × 0.5) + 3 = 28.
				float multiplier = 1;
				if (graphicConfigs[i]._GridResolution.smoothGrid != 0)
					multiplier = 1 / graphicConfigs[i]._GridResolution.smoothGrid;
				_vectorGrid.m_GridWidth = (int)(_vectorGrid.m_GridWidth * multiplier * graphicConfigs[i]._GridResolution.percentGrid) + graphicConfigs[i]._GridResolution.addGridWidth;
				_vectorGrid.m_GridHeight = (int)(_vectorGrid.m_GridHeight * multiplier * graphicConfigs[i]._GridResolution.percentGrid) + graphicConfigs[i]._GridResolution.addGridHeight;
				_vectorGrid.m_GridScale = _vectorGrid.m_GridScale * graphicConfigs[i]._GridResolution.scaleMultiplier * ((graphicConfigs[i]._GridResolution.smoothGrid != 0) ? graphicConfigs[i]._GridResolution.smoothGrid : 1);
                // This setter also moves the grid to z 0. A non-zero configured position set just
                // after overrides that.
                _camera.distanceCamera = graphicConfigs[i]._GridResolution.camDistance;
                Vector2 delta = _camera.delta;
				_camera.delta = new Vector2(delta.x * graphicConfigs[i]._GridResolution.deltaXMultiplier, delta.y * graphicConfigs[i]._GridResolution.deltaYMultiplier);
                if (graphicConfigs[i]._GridResolution.position != Vector3.zero)
                {
                    _vectorGrid.transform.position = graphicConfigs[i]._GridResolution.position;
                }
				if (graphicConfigs[i]._GridResolution.smoothGrid != 0)
					_vectorGrid.m_GridSmoothingFactor = (int)(_vectorGrid.m_GridSmoothingFactor * graphicConfigs[i]._GridResolution.smoothGrid);
				// Only the first matching config is applied.
				break;
			}
        }
    }
}
