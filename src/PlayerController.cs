using UnityEngine;

/// <summary>
/// The ball. An "Obstacle" ends the game, a "Star" adds one to the saved stars, and the "Win"
/// object raises the level and reloads the scene.
/// </summary>
public class PlayerController : MonoBehaviour {

    public static PlayerController instance;
    public bool gameEnd;
    public GameObject loseCanvas;
    public GameManager GM;
    public CameraFollow cameraFollow;

    private void Awake()
    {
        instance = this;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // The last obstacle is tagged "Neutral", so it does no harm.
        if (collision.gameObject.CompareTag("Obstacle"))
        {
            gameEnd = true;
            cameraFollow.TriggerShake();
            // The ball stops, so it can neither lose again nor reach the win.
            GetComponent<Rigidbody2D>().simulated = false;
        }

        if (collision.gameObject.CompareTag("Win"))
        {
            PlayerPrefs.SetInt("Level", PlayerPrefs.GetInt("Level") + 1);
            GM.RestartScene();
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Star"))
        {
            PlayerPrefs.SetInt("Stars", PlayerPrefs.GetInt("Stars") + 1);
            Destroy(other.gameObject);
        }
    }
}
