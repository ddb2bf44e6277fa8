/*
 * Runs a terrain with a building side and a defense side. It switches between the sides, places
 * selection markers, and snaps and checks structures that are being moved on a tile grid. setSide
 * slides the wrapper and sets the new terrain size at once; when the slide ends, onSideFinish
 * shows the gate objects again and rearranges them for the new side. During a move, startMoving
 * builds gridMatrix, moveObject snaps each target and tints the grid through isValidPosition, and
 * endMoving discards the matrix. run steps a bouncing arrow on the gate.
 */
using UnityEngine;
using UnityEngine.U2D;
using System;

public class TerrainManager : MonoBehaviour
{
	/// <summary>
	/// Side lengths in tiles of the square building and defense terrains; slideCamera is how far
	/// setSide moves the wrapper.
	/// </summary>
	public int buildingSize;
	public int defenseSize;
	public float slideCamera;

	public Transform tGrid;
	public Transform tObjects;
	public Transform tObjectGrid;
	public Transform tBuildings;
	public Transform tBuildObjects;
	public Transform tDefenses;
	public Transform tDefObjects;
	public Transform tGateObjects;
	/// <summary>
	/// Four corner markers; setSquareSelection places index 0 top-right, 1 bottom-right, 2
	/// bottom-left and 3 top-left.
	/// </summary>
	public Transform[] tBuildSelecteds;
	public Transform[] tBuildMovings;
	public Transform[] tDefMovings;
	/// <summary>
	/// Index 0 is the maximum-range ring and index 1 the minimum-range ring.
	/// </summary>
	public Transform[] tDefRanges;
	public Transform[] tDefDebSelecteds;
	public Transform tDefSelected;
	public MeshRenderer meshGrid;
	public GameObject goBuildSelecteds;
	public GameObject goBuildMovings;
	public GameObject goWrapper;
	public GameObject goDefDebSelecteds;
	public GameObject goDefMovings;

	private bool isBuildingSide = true;
	/// <summary>
	/// The side the grid mesh was last sized for, so setGrid rescales only after a side switch.
	/// </summary>
	private bool gridInBuildingSide = true;
	/// <summary>
	/// Cell states indexed [y, x]: 0 free, 1 occupied, 2 a free bottom-left corner where the whole
	/// moving footprint fits. It is null between moves and is rebuilt only when null.
	/// </summary>
	private int[,] gridMatrix;
	private Transform tAnimArrow;
	/// <summary>
	/// Set in Start and in setSide; stays zero when Start returns early.
	/// </summary>
	private Vector2 terrainSize;
	/// <summary>
	/// True from setSide until onSideFinish, so slides never overlap.
	/// </summary>
	private bool isChanging = false;
	private float lastCall;
	private bool animGoingUp = true;
	/// <summary>
	/// A half cycle is 25 steps of 0.0035 units and 0.01 scale, which comes to 0.0875 units of
	/// travel and a scale change of 0.25.
	/// </summary>
	private int animTotalTimes = 25;
	private Vector3 animStepPosition = new Vector3(0, 0.0035f, 0);
	private Vector3 animStepScale = new Vector3(0.01f, 0.01f, 0);
	private int animRunTimes = 0;
	/// <summary>
	/// Offset from the touch point to the structure centre, so the structure keeps its place under
	/// the finger instead of jumping onto it.
	/// </summary>
	private Vector3 _moveOffset;
	private SpriteAtlas defenseRegionAtlas;

	void Start()
	{
		// Without a "dgen" child under the defenses, nothing is set up here.
		if(tDefenses.Find("dgen") == null)
			return;
		
		terrainSize = new Vector2(buildingSize, buildingSize);
		updateGateObjects();
	}

	public void run() {
		// One step at most every 0.04 s of real time, so a 25-step half cycle takes at least 1 s;
		// adding rtime moves lastCall up to now.
		float rtime = Time.realtimeSinceStartup - lastCall;
		if (rtime >= 0.04f) {
			runAnim ();
			lastCall += rtime;
		}
	}

	private void runAnim() {
		// When the counter runs out, the direction flips and the count starts again.
		if (animRunTimes == 0) {
			animRunTimes = animTotalTimes;
			animGoingUp = !animGoingUp;
		}
		if (animGoingUp) {
			tAnimArrow.localPosition += animStepPosition;
			// The scale change is mirrored by side: on the building side the arrow grows while
			// rising, on the defense side it shrinks.
			if (isBuildingSide)
				tAnimArrow.localScale += animStepScale;
			else
				tAnimArrow.localScale -= animStepScale;
		} else {
			tAnimArrow.localPosition -= animStepPosition;
			if (isBuildingSide)
				tAnimArrow.localScale -= animStepScale;
			else
				tAnimArrow.localScale += animStepScale;
		}
		animRunTimes--;
	}
		
	public bool setSide(bool isBuildingSide) {
		if(isChanging)
			return false;

		// isChanging is cleared in onSideFinish, the callback of the slide animation.
		isChanging = true;
		this.isBuildingSide = isBuildingSide;
		int size;
		Vector3 up;
		float factor = 1f;
		if(isBuildingSide) {
			up = new Vector3(0, -slideCamera, 0);
			size = buildingSize;
		} else {
			up = new Vector3(0, slideCamera, 0);
			size = defenseSize;
			// The touch factor is the ratio of the terrain sizes, for example 26 / 40 = 0.65 on
			// the defense side; the building side uses 1.
			factor = ((float)defenseSize / (float)buildingSize);
		}
		tGateObjects.gameObject.SetActive(false);
		AnimationManager.addMove(goWrapper, 0.5f, up).setCallBack(onSideFinish);
		Camera.main.GetComponent<TouchManager>().setFactor(factor, isBuildingSide, Tutorial.instance.slideToTop(isBuildingSide));
		terrainSize = new Vector2(size, size);
		return true;
	}

	public void setGateObjectsStatus(bool active) {
		tGateObjects.gameObject.SetActive(active);
	}

	private void onSideFinish() {
		tGateObjects.gameObject.SetActive(true);
		updateGateObjects();
		RegionController.instance.setStructureUnselected();
		isChanging = false;
	}

	/// <summary>
	/// Shows the gate variant for the current side, switches "dgen" on only on the defense side,
	/// and resets the arrow's position, scale and counter. The building-side arrow starts high and
	/// moves down first; the defense-side arrow starts low and moves up.
	/// </summary>
	private void updateGateObjects() {
		if(isBuildingSide) {
			tGateObjects.Find("RegionToDefense").gameObject.SetActive(true);
			tGateObjects.Find("DefenseToRegion").gameObject.SetActive(false);
			tGateObjects.Find("Canvas").localPosition = new Vector3(0, 0.075f, 0);
			tDefenses.Find("dgen").gameObject.SetActive(false);
			tAnimArrow = tGateObjects.Find("RegionToDefense/Arrow");
			tAnimArrow.localPosition = new Vector3(0, 0.85f, 0);
			animGoingUp = false;
		}
		else {
			tGateObjects.Find("RegionToDefense").gameObject.SetActive(false);
			tGateObjects.Find("DefenseToRegion").gameObject.SetActive(true);
			tGateObjects.Find("Canvas").localPosition = new Vector3(0, 1.85f, 0);
			tDefenses.Find("dgen").gameObject.SetActive(true);
			tAnimArrow = tGateObjects.Find("DefenseToRegion/Arrow");
			tAnimArrow.localPosition = new Vector3(0, 0.15f, 0);
			animGoingUp = true;
		}
		tAnimArrow.localScale = new Vector3(1.25f, 1.25f, 0);
		animRunTimes = animTotalTimes;
		Transform tShadow = tGateObjects.Find("Shadow");
		// A y scale of -1 flips the shadow vertically on the building side.
		tShadow.localScale = new Vector2(2450f, (isBuildingSide ? -1 : 1));
		tShadow.localPosition = new Vector2(0, isBuildingSide ? -0.53f : 1.02f);
	}

	private void setGridStatus(BaseStructure structure) {
		Color color = UIColor.RED_GRID;

		if (isValidPosition(structure)) {
			color = isBuildingSide ? UIColor.REGION_GRAY_GRID : UIColor.DEFENSE_GRAY_GRID;
		}

		meshGrid.material.SetColor("_TintColor", color);
	}

	/// <summary>
	/// Turns the structure's centre into its bottom-left cell by subtracting half its size and
	/// adding half the terrain. For example, on a 40-tile terrain a 2×2 structure at (1, -3) maps
	/// to column 20, row 16. This reads gridMatrix, so it works only between startMoving and
	/// endMoving.
	/// </summary>
	public bool isValidPosition(BaseStructure structure) {
		Vector3 position = structure.transform.localPosition;
		Vector2 size = structure.getSize();
		float halfTileSizeX = size.x / 2f;
		float halfTileSizeY = size.y / 2f;
		int coordY = (int)(position.y - halfTileSizeY + (int)(terrainSize.y / 2));
		int coordX = (int)(position.x - halfTileSizeX + (int)(terrainSize.x / 2));
		return (gridMatrix[coordY, coordX] == 2);
	}

	public void setSelection(BaseStructure structure)
	{
		int order = structure.getSortingOrder();
		if(isBuildingSide) {
			setSquareSelection(structure, order, tBuildSelecteds, goBuildSelecteds);
		} else {
			// On the defense side, configuration id 1 gets the gate marker, defenses get a marker
			// sized to their footprint plus range rings, and every other structure gets the corner
			// markers.
			if (structure.getCfgId () == 1) {
				setGeneratorSelection (structure, order);
			} else if (structure.isDefense ()) {
				setDefensesSelection (structure, order);
			} else {
				setSquareSelection (structure, order, tDefDebSelecteds, goDefDebSelecteds);
			}
		}
	}

	private void setSquareSelection(BaseStructure structure, int order, Transform[] tSelecteds, GameObject goSelecteds) {
		// Distance from the centre to the middle of the corner tiles, for example 1.0 for size 3;
		// the small constants push each corner sprite outward.
		float xCoord = structure.getSize().x / 2 - 0.5f;
		float yCoord = structure.getSize().y / 2 - 0.5f;

		tSelecteds[0].localPosition = new Vector3(xCoord + .28f, yCoord + .28f, 0);
		tSelecteds[1].localPosition = new Vector3(xCoord + .20f, -yCoord - .17f, 0);
		tSelecteds[2].localPosition = new Vector3(-xCoord - .16f, -yCoord - .15f, 0);
		tSelecteds[3].localPosition = new Vector3(-xCoord - .19f, yCoord + .19f, 0);
		foreach (Transform t in tSelecteds)
			t.GetComponent<SpriteRenderer>().sortingOrder = order;

		// Markers sit relative to these containers, so moving the containers places them over the
		// structure.
		setObjectsPosition(structure.transform.localPosition);
		goSelecteds.SetActive(true);
	}

	private void setGeneratorSelection(BaseStructure structure, int order) {
		float xCoord = 0.15f;
		float yCoord = 0.17f;
		float scale = 2f;

		tDefSelected.GetComponent<SpriteRenderer> ().sprite = General.getSprite (getDefensesRegionAtlas (), "gate-select");
		tDefSelected.localPosition = new Vector3 (xCoord, yCoord, 0);
		tDefSelected.localScale = new Vector3 (scale, scale, 1);
		tDefSelected.GetComponent<SpriteRenderer> ().sortingOrder = order;

		setObjectsPosition (structure.transform.localPosition);
		tDefSelected.gameObject.SetActive (true);
	}

	private void setDefensesSelection(BaseStructure structure, int order) {
		float size = structure.getSize ().x;
		float xCoord, yCoord, scale;
		// Footprint widths 2 and 4 have their own sprites; any other width uses the 3×3 sprite.
		if (size == 2) {
			tDefSelected.GetComponent<SpriteRenderer> ().sprite = General.getSprite (getDefensesRegionAtlas (), "defense-select22");
			xCoord = 0.05f;
			yCoord = 0.05f;
			scale = 1.04f;
		} else if (size == 4) {
			tDefSelected.GetComponent<SpriteRenderer> ().sprite = General.getSprite (getDefensesRegionAtlas (), "defense-select44");
			xCoord = 0.105f;
			yCoord = 0.095f;
			scale = 1.025f;
		} else {
			tDefSelected.GetComponent<SpriteRenderer> ().sprite = General.getSprite (getDefensesRegionAtlas (), "defense-select33");
			xCoord = 0.08f;
			yCoord = 0.08f;
			scale = 1.025f;
		}

		CfgDefense cfg = ((Defense)structure).getCfg();
		float maxRange = cfg.getMaxRange (structure.getLevel ());
		float minRange = cfg.getMinRange();

		// A ring is changed only when its range is above zero, with a scale of 0.38 per unit of
		// maximum range or 0.46 per unit of minimum range; clearSelection hides both rings.
		if (maxRange > 0) {
			float scl = maxRange * 0.38f;
			tDefRanges[0].localScale = new Vector3 (scl, scl, 1);
			tDefRanges[0].gameObject.SetActive (true);
		}

		if (minRange > 0) {
			float scl = minRange * 0.46f;
			tDefRanges[1].localScale = new Vector3 (scl, scl, 1);
			tDefRanges[1].gameObject.SetActive (true);
		}

		tDefSelected.localPosition = new Vector3 (xCoord, yCoord, 0);
		tDefSelected.localScale = new Vector3 (scale, scale, 1);
		tDefSelected.GetComponent<SpriteRenderer> ().sortingOrder = order;

		setObjectsPosition (structure.transform.localPosition);
		tDefSelected.gameObject.SetActive (true);
	}

	public SpriteAtlas getDefensesRegionAtlas() {
		// Loaded from Resources on first use and kept for later calls.
		if (defenseRegionAtlas == null) {
			defenseRegionAtlas = Resources.Load<SpriteAtlas> ("Defenses/DefensesRegionAtlas");
		}
		return defenseRegionAtlas;
	}

	public void clearSelection()
	{
		goBuildSelecteds.SetActive(false);
		tDefSelected.gameObject.SetActive(false);
		goDefDebSelecteds.SetActive(false);
		tDefRanges[0].gameObject.SetActive (false);
		tDefRanges[1].gameObject.SetActive (false);
	}

	private void setObjectsPosition(Vector3 localPosition)
	{
		tObjects.localPosition = localPosition;
		tBuildObjects.localPosition = localPosition;
		tDefObjects.localPosition = localPosition;
	}

	public void startMoving(BaseStructure structure, Vector3 touchPosition)
	{
		_moveOffset = structure.transform.localPosition - touchPosition;
		Vector2 size = structure.getSize();
		// Sizes the terrain grid before it is shown.
		setGrid ();
		// Scaling the mesh to the footprint and tiling its texture by the same size gives one
		// texture tile per cell.
		tObjectGrid.localScale = size;
		tObjectGrid.GetComponent<MeshRenderer>().material.mainTextureScale = size;
		// Half the size plus 0.5 places the moving arrows one half tile outside the footprint.
		float xCoord = size.x / 2 + 0.5f;
		float yCoord = size.y / 2 + 0.5f;
		if(isBuildingSide) {
			setMovingPositions (tBuildMovings, xCoord, yCoord);
		} else {
			setMovingPositions (tDefMovings, xCoord, yCoord);
		}
		setMovingMode(true);
		// The matrix has to exist before setGridStatus, because isValidPosition reads it; the
		// moving structure is excluded so it does not block itself.
		setGridMatrix(structure);
		setGridStatus(structure);
	}

	private void setMovingPositions(Transform[] tMovings, float xCoord, float yCoord) {
		tMovings[0].localPosition = new Vector3(xCoord, 0.06f, 0);
		tMovings[1].localPosition = new Vector3(0.06f, -yCoord + 0.12f, 0);
		tMovings[2].localPosition = new Vector3(-xCoord + 0.12f, 0.06f, 0);
		tMovings[3].localPosition = new Vector3(0.06f, yCoord, 0);
	}

	private void setGrid() {
		if (isBuildingSide == gridInBuildingSide)
			return;
		tGrid.localScale = terrainSize;
		meshGrid.material.mainTextureScale = terrainSize;
		gridInBuildingSide = isBuildingSide;
	}

	public void endMoving()
	{
		setMovingMode(false);
		// Clearing the matrix lets the next move rebuild it for the next structure and size.
		gridMatrix = null;
	}

	private void setMovingMode(bool movingMode)
	{
		if(isBuildingSide) {
			goBuildSelecteds.SetActive(!movingMode);
			goBuildMovings.SetActive(movingMode);
		} else {
			tDefSelected.gameObject.SetActive(!movingMode);
			goDefMovings.SetActive(movingMode);
		}
		tObjectGrid.gameObject.SetActive(movingMode);
		tGrid.gameObject.SetActive(movingMode);
	}

	/// <summary>
	/// Finds the free cell closest in Manhattan distance to the terrain centre. On a 40-tile
	/// terrain the centre is (19.5, 19.5), and a 2×2 footprint at cell (19, 19) gives the position
	/// (0, 0). The strict comparison keeps the first match in row-then-column order on ties. It
	/// returns null when no cell is marked 2.
	/// </summary>
	public Vector2? getFreeGridPosition(Vector2 size)
	{
		int halfBSizeY = (int)(terrainSize.y / 2);
		int halfBSizeX = (int)(terrainSize.x / 2);
		float halfTileSizeX = size.x / 2f;
		float halfTileSizeY = size.y / 2f;

		setGridMatrix(null, size);

		Vector2 vIdeal = new Vector2((terrainSize.x - 1) / 2, (terrainSize.y - 1) / 2);
		float min = 9999;
		Vector2 vFinal = Vector2.zero;
		for(int y = 0; y < terrainSize.y; y++){
			for(int x = 0; x < terrainSize.x; x++) {
				if(gridMatrix[y, x] != 2)
					continue;
				float result = Mathf.Abs(x - vIdeal.x) + Mathf.Abs(y - vIdeal.y);
				if(result < min) {
					vFinal = new Vector2(x - halfBSizeX + halfTileSizeX, y - halfBSizeY + halfTileSizeY);
					min = result;
				}
			}
		}

		gridMatrix = null;

		return min == 9999 ? (Vector2?) null : vFinal;
	}

	private void setGridMatrix(BaseStructure structure)
	{
		setGridMatrix(structure, structure.getSize());
	}

	private void setGridMatrix(BaseStructure excludeStructure, Vector2 size)
	{
		if(gridMatrix != null)
			return;

		gridMatrix = new int[(int)terrainSize.y, (int)terrainSize.x];
		Array.Clear(gridMatrix, 0, gridMatrix.Length);

		// Occupied cells are marked first. The scan then goes up the rows and to the right, while
		// each footprint check looks only at the cell itself and cells above or to the right of
		// it. Those cells have not been marked 2 yet, so the != 0 test sees only free or occupied.
		setOccupiedPos(excludeStructure);

		//setting free pos
		for(int yFloor = 0; yFloor < terrainSize.y; yFloor++) {
			for(int xFloor = 0; xFloor < terrainSize.x; xFloor++) {
				bool free = true;
				for(int ySize = 0; free && ySize < size.y; ySize++) {
					for(int xSize = 0; free && xSize < size.x; xSize++) {
						if(xFloor + xSize >= terrainSize.x ||
						   yFloor + ySize >= terrainSize.y ||
						   gridMatrix[yFloor + ySize, xFloor + xSize] != 0)
							free = false;
					}
				}
				if(free)
					gridMatrix[yFloor, xFloor] = 2;
			}
		}
	}

	private void setOccupiedPos(BaseStructure excludeStructure)
	{
		// Only structures under the current side's container occupy cells.
		BaseStructure[] structures = getTerrain().GetComponentsInChildren<BaseStructure>();
		int halfBSizeY = (int)(terrainSize.y / 2);
		int halfBSizeX = (int)(terrainSize.x / 2);
		foreach(BaseStructure structure in structures) {
			//it dont set for the structure being moved (to dont colide with itself)
			if(excludeStructure != null && structure.Equals(excludeStructure))
				continue;

			Vector2 pos = structure.getTilePos();
			Vector2 size = structure.getSize();
			float halfTileSizeX = size.x / 2f;
			float halfTileSizeY = size.y / 2f;

			for(int ySize = 0; ySize < size.y; ySize++) {
				for(int xSize = 0; xSize < size.x; xSize++) {
					// Same centre-to-cell mapping as isValidPosition: a 2×2 structure at (0, 0) on
					// a 40-tile terrain fills rows and columns 19 and 20.
					int ySet = (int)(ySize - halfTileSizeY + pos.y + halfBSizeY);
					int xSet = (int)(xSize - halfTileSizeX + pos.x + halfBSizeX);
					gridMatrix[ySet, xSet] = 1;
				}
			}
		}

		if(!isBuildingSide) {
			// Fixed blocked cells near the bottom-left and top-right corners of the defense side;
			// the indices need a grid of at least 26 cells per side.
			gridMatrix[0,0] = 1;
			gridMatrix[0,1] = 1;
			gridMatrix[1,0] = 1;

			//corners
			gridMatrix[25,23] = 1;
			gridMatrix[24,24] = 1;
			gridMatrix[25,24] = 1;
			gridMatrix[23,25] = 1;
			gridMatrix[24,25] = 1;
			gridMatrix[25,25] = 1;
		}
	}

	public bool moveObject(BaseStructure structure, Vector3 target)
	{
		target = target + _moveOffset;
		Vector2 size = structure.getSize();
		// Even sizes snap the centre to whole numbers and odd sizes to half numbers, so the edges
		// land on tile borders. The cast truncates toward zero: 2.7 becomes 2.5 and -2.7 becomes
		// -2.5.
		if(size.x % 2 == 0) {
			target.x = (float) Math.Round(target.x);
		} else {
			target.x = (int) target.x + (target.x >= 0 ? 0.5f : -0.5f);
		}
		
		if(size.y % 2 == 0) {
			target.y = (float) Math.Round(target.y);
		} else {
			target.y = (int) target.y + (target.y >= 0 ? 0.5f : -0.5f);
		}

		target.z = 0;

		// An out-of-bounds target returns false and leaves the structure in place; an overlapping
		// target that is in bounds still moves it, and the grid turns red.
		if(isWithinBoundaries(target, size)) {
			structure.setPosition(target);
			setObjectsPosition(target);
			setGridStatus(structure);
			return true;
		} else
			return false;
	}

	private bool isWithinBoundaries(Vector3 target, Vector2 size)
	{
		int halfBSizeY = (int)(terrainSize.y / 2);
		int halfBSizeX = (int)(terrainSize.x / 2);
		float halfTileSizeX = size.x / 2f;
		float halfTileSizeY = size.y / 2f;
		float minX = target.x - halfTileSizeX;
		float maxX = target.x + halfTileSizeX;
		float minY = target.y - halfTileSizeY;
		float maxY = target.y + halfTileSizeY;
		// Fixed tile coordinates cut a stepped top-right corner and the bottom-left corner; for
		// example, a 2×2 structure at (11, 11) has both edges at 12 and is rejected.
		if(!isBuildingSide) {
			//corners
			if((maxX > 10 && maxY > 12) ||
				(maxX > 11 && maxY > 11) ||
				(maxX > 12 && maxY > 10) ||
				(minX <= -12 && minY < -12) ||
				(minX < -12 && minY <= -12))
				return false;
		}
		// Both edges must lie within half the terrain; on a 40-tile terrain, a 2×2 structure
		// centred at 19 reaches 20 and still passes.
		return (minX >= -halfBSizeX &&
			maxX <= halfBSizeX &&
			minY >= -halfBSizeY &&
			maxY <= halfBSizeY);
	}

	public Transform  getTerrain()
	{
		return isBuildingSide ? tBuildings : tDefenses;
	}

	public void setGateCollider(Transform tDefense)
	{
		// Reparents the child named "Gate Collider" under the given defense transform.
		tDefenses.Find ("Gate Collider").SetParent (tDefense);
	}
}
