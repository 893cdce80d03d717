/*
 * Tilts child transforms named sticker or sticker2 by an angle taken from Perlin noise, roughly
 * -20 to 20 degrees, and flips them 180 degrees when a second noise sample falls below 0.2.
 */
using UnityEngine;

public class RandomSticker : MonoBehaviour
{

    Transform[] stickers;

    // Use this for initialization
    void Start()
    {
        stickers = this.gameObject.GetComponentsInChildren<Transform>();

        foreach (Transform x in stickers)
        {
            if (x.name == "sticker" || x.name == "sticker2")
            {
                // Both noise samples and the base angles come from this object's transform, so all
                // matching children get the same rotation, and it is the same on every run at that
                // position.
                Vector3 myEuler = transform.eulerAngles;
                myEuler.z = Mathf.PerlinNoise(transform.position.x, transform.position.z) * 40 - 20;
                if (Mathf.PerlinNoise(-transform.position.z * 3, transform.position.x * 3) < 0.2)
                {
                    myEuler.z = myEuler.z + 180;
                }
                x.transform.eulerAngles = myEuler;
            }
        }
    }



    // Update is called once per frame
    void Update()
    {

    }
}
