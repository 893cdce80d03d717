/*
 * Keeps copies of an animated object out of sync. Start jumps the current layer-0 state to a
 * random point in its cycle. While the object is enabled, a coroutine waits 0 to 5 seconds, then
 * fires one of two idle triggers every 3 to 15 seconds.
 */
using System.Collections;
using UnityEngine;

public class RandomIdle : MonoBehaviour
{

    float delay;

    float idleDelay;

    float randomIdle;

    void Start()
    {

        var anim = GetComponent<Animator>();
        //get the AnimatorStateInfo at layer zero (0)
        AnimatorStateInfo animationState = anim.GetCurrentAnimatorStateInfo(0);
        //Start the animation at a random time between 0 and 1(full length)
        anim.Play(animationState.fullPathHash, -1, Random.Range(0f, 1f));

    }
    void OnEnable()
    {

        delay = Random.Range(0f, 5f);

        // The coroutine is started by name so OnDisable can stop it by the same name. Each
        // re-enable draws a new initial delay.
        StartCoroutine("TriggerIdle");

    }

    void OnDisable()
    {

        StopCoroutine("TriggerIdle");

    }

    void Update()
    {

    }

    IEnumerator TriggerIdle()
    {

        yield return new WaitForSeconds(delay);

        while (true)
        {

            //Triggers idles abotu avery 3-15 seconds. 

            idleDelay = Random.Range(3f, 15f);

            yield return new WaitForSeconds(idleDelay);

            // The integer overload of Range excludes 4, giving 0 to 3. Three values in four pick
            // idle02, and only 0 picks idle03.
            randomIdle = Random.Range(0, 4);

            if (randomIdle >= 1f)
            {
                transform.GetComponent<Animator>().SetTrigger("trigger_idle02");

            }
            else
            {
                transform.GetComponent<Animator>().SetTrigger("trigger_idle03");

            }


        }

    }


}
