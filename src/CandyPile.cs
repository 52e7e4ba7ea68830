/*
 * Sets a candy pile's height from its amount and switches its outline highlight every frame. Start
 * caches the transform that Update reads, then tints the renderer's material from a material
 * resource named after candyType. pileOrder gives each candy type a fixed index.
 */
using UnityEngine;

public class CandyPile : MonoBehaviour {

	public CandyType candyType;

	public int amount;
	private Transform m_transform;

	[Header("Highlighting")]
	public bool highlight = false;

	public float yOffset = 0.535f;
	public float maxY = 0.68f;

	public Color highlightColor = Color.yellow;
	public float highlightWidth = 1f;
	public float highlightDuration = 2f;

	//=======================================================
	public static readonly CandyType[] pileOrder = { 
		CandyType.ChocolateBar,
		CandyType.Jawbreaker,
		CandyType.Lollipop,
		CandyType.Snake,
		CandyType.FakeTeeth
	};


	/// <summary>
	/// Searches pileOrder in order and returns the index of the first match, or -1 if the type is
	/// not listed.
	/// </summary>
	public static int GetCandyIndex(CandyType type) {
		for (int i = 0; i < pileOrder.Length; i++) {
			if (pileOrder[i] == type)
				return i;
		}
		return -1;
	}

	// Use this for initialization
	void Start () {
		m_transform = transform;

		//load appropriate material
		GetComponent<Renderer>().material.color = Resources.Load<Material>("Art/Materials/Candy/" + candyType.ToString()).color;
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 v = m_transform.localPosition;
		// An empty pile drops to y 0 and returns before the highlight code, so the outline keeps
		// whatever setting it last had.
		if (amount == 0) {
			v.y = 0;
			m_transform.localPosition = v;
			return;
		}
		// Height rises linearly from yOffset and reaches maxY at 25 units; for example, amount 10
		// gives 0.535 + 0.4 × 0.145 = 0.593.
		v.y = yOffset + (amount / 25f) * (maxY - yOffset);

		m_transform.localPosition = v;

		if (highlight) {
			GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0,0));
          	GetComponent<Renderer>().material.SetFloat("_Outline", highlightWidth * 0.005f);
		}
		else {
          	GetComponent<Renderer>().material.SetFloat("_Outline", 0f);

			GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(1, 0));
		}
	}

	// max, min inclusive
	private float Sinusoid(float period, float min, float max) {
		return Mathf.Sin(Mathf.PI * 2 * Time.time / period) * ((max - min) / 2f) + (min + max) / 2f;
	}
}
