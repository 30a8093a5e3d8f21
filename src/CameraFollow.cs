using UnityEngine;

public class CameraFollow : MonoBehaviour {

    public Transform player;
    Transform camTransform;
    float shakeDuration;
    float shakeMagnitude = 0.05f;
    float dampingSpeed = 1f;
    Vector3 shakeOffset;
    public Vector3 offset;
    public GameManager GM;
    private void Awake()
    {
        if(camTransform == null)
        {
            camTransform = GetComponent<Transform>();
        }
        
    }

    private void FixedUpdate()
    {
        // Each physics step moves the camera up to 0.05 units from where it rests, in a random
        // direction, and the last offset is undone when the shake ends.
        // TriggerShake's 0.3 seconds at damping 1 lasts 0.3 seconds of fixed steps.
        if(shakeDuration > 0)
        {
            camTransform.localPosition -= shakeOffset;
            shakeOffset = Random.insideUnitSphere * shakeMagnitude;
            camTransform.localPosition += shakeOffset;

            // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
            shakeDuration -= Time.deltaTime * dampingSpeed;
        }
        else
        {
            shakeDuration = 0f;
            camTransform.localPosition -= shakeOffset;
            shakeOffset = Vector3.zero;
        }
    }
    void LateUpdate () 
	{
        // LateUpdate runs after the player has moved this frame. It keeps the camera 1.5 units
        // below the player at z -10, and leaves x unchanged.
        if(player != null && GM.gameStart)
        {
            Vector3 newPosition = transform.position;
            newPosition.y = player.position.y - 1.5f;          
            newPosition.z = -10f;
            transform.position = newPosition;
            

        }
        

	}

    public void TriggerShake()
    {
        shakeDuration = 0.3f;
    }
}
