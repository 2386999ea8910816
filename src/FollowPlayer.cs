/*
 * Each frame, sits 3 up and 5 behind the player, pitched 33 degrees down.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour
{
    public GameObject Player;
    private void Update()
    {
        transform.position = Player.transform.position+new Vector3(0,3,-5);
        transform.eulerAngles = new Vector3(33, 0, 0);
    }
}
