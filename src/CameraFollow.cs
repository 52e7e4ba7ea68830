/*
 * Keeps this object at a fixed offset from a target every frame. It does not move during bully
 * camera shots or during the tutorial steps that stage the bully scene, and the camera stays where
 * it is then.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public GameObject objectToFollow;
    public float zPadding;
    public float xPadding;
    public float yPadding;

    Transform m_followTransform;
    Transform m_transform;

    // Use this for initialization
    void Start()
    {
        m_transform = transform;
        // objectToFollow must be set before Start, because its transform is cached only once here.
        m_followTransform = objectToFollow.transform;
    }

    // Update is called once per frame
    void Update()
    {
        if (GameController.CurrentState == GameController.GameState.BullyCam)
            return;

        if (GameController.CurrentState == GameController.GameState.Tutorial)
        {
            if (GameController.CurrentTutorialState == GameController.TutorialState.BullyCam)
                return;
            if (GameController.CurrentTutorialState == GameController.TutorialState.BullyTargetChild)
                return;
            if (GameController.CurrentTutorialState == GameController.TutorialState.WaitForChildToBeBullied)
                return;
            if (GameController.CurrentTutorialState == GameController.TutorialState.BullyAndChildRunOff)
                return;
        }

        // The position is copied directly with no smoothing, and the rotation is left unchanged.
        m_transform.position = new Vector3(m_followTransform.position.x + xPadding, m_followTransform.position.y + yPadding,
            m_followTransform.position.z + zPadding);
    }
}
