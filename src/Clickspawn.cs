using UnityEngine;


public class Clickspawn : MonoBehaviour
{
	public GameObject Brick;


    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        { //when the left button is pressed
            // Adding 10 to z puts the block 10 units in front of the camera; with z at 0 it would
            // sit on the camera plane.
            GameObject NewBrick = Instantiate(Brick, Camera.main.ScreenToWorldPoint(Input.mousePosition + new Vector3(0, 0, 10)),
            Brick.transform.rotation) as GameObject; // create an object at the mouse position
            NewBrick.transform.Rotate(0, 0, Random.Range(0, 0));
            // Width ranges 0.4 to 0.8, height is always 0.24.
            NewBrick.transform.localScale = new Vector3(Random.Range(1.0f, 2.0f), 0.6f, 1.0f) * 0.4f; // randomly change the scale of the block
            // Mass is area times 5, so a width of 0.6 gives 0.6 * 0.24 * 5 = 0.72. The prefab
            // needs a Rigidbody2D.
            NewBrick.GetComponent<Rigidbody2D>().mass = NewBrick.transform.localScale.x * NewBrick.transform.localScale.y * 5;
            Destroy(NewBrick, 1.4f); //destroy the newly created object after 1.4 seconds
        }
    }
}
