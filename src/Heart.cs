/*
 * Shows a heart with a candy icon for m_showDuration seconds after Show, loading the icon material
 * from Resources by the candy type's name. While it is shown, both parts are turned each frame to
 * face directly away from the main camera. Once the time runs out, both renderers are hidden.
 */
using UnityEngine;

public class Heart : MonoBehaviour {

    private Transform m_candyTransform;

    private float m_showTimer;
    public float m_showDuration = 3f;

    public void Show(CandyType type)
    {
        SetCandy(type);

        m_showTimer = 0;

        SetVisibility(true);
    }

    void SetCandy(CandyType type)
    {
        Renderer rend = m_candyTransform.gameObject.GetComponent<Renderer>();
        string materialPath = "Art/Materials/Hearts/" + type.ToString();
        Material mat = Resources.Load<Material>(materialPath);
        rend.material = mat;
    }

    void SetVisibility(bool visible)
    {
        GetComponent<Renderer>().enabled = visible;
        m_candyTransform.GetComponent<Renderer>().enabled = visible;
    }

    // Use this for initialization
    void Start()
    {
        m_candyTransform = transform.Find("Candy");
        // Starting past the duration hides the heart on its first Update.
        m_showTimer = m_showDuration + 1;
    }

    // Update is called once per frame
    void Update()
    {
        m_showTimer += Time.deltaTime;
        
        if (m_showTimer > m_showDuration)
        {
            SetVisibility(false);
        }
        else if (Camera.main != null)
        {
            // 2 * position - camera is the camera's point mirrored through this object, so LookAt
            // aims the forward axis straight away from the camera.
            transform.LookAt(2 * transform.position - Camera.main.transform.position);
            m_candyTransform.LookAt(2 * m_candyTransform.position - Camera.main.transform.position);
        }
    }
}
