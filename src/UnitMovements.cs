/*
 * Moves a pooled object each frame along MoveAxis at MoveSpeed times the manager's level speed,
 * and deactivates it once it passes x -50, or y -10 in stage 2.
 */
using UnityEngine;

public class UnitMovements : MonoBehaviour
{
    public Vector3 MoveAxis;
    public float MoveSpeed;
    private void Start()
    {
    }
    void Update()
    {
        if (GameManager.gameManager.currentStage.StageID != 2)
        {
            if (transform.position.x <= -50)
                gameObject.SetActive(false);
        }
        else
        {
            if (transform.position.y <= -10)
                gameObject.SetActive(false);
        }

        // Stage 1 runs at three quarters of the level speed.
        if (GameManager.gameManager.currentStage.StageID == 1)
        {
            transform.Translate(MoveAxis * MoveSpeed * (GameManager.gameManager.LevelSpeed * 0.75f) * Time.deltaTime, Space.Self);
        }
        else
        {
            transform.Translate(MoveAxis * MoveSpeed * GameManager.gameManager.LevelSpeed * Time.deltaTime, Space.Self);
        }
    }
}
