/*
 * A label that plays its Show animation when enabled and deactivates itself timeEnabled seconds
 * later, so it can be enabled again later.
 */
using UnityEngine;
using UnityEngine.UI;

public class PointLabel : MonoBehaviour
{
    public float timeEnabled = 1;

    [System.NonSerialized]
    public Text label;

    [System.NonSerialized]
    public Animator animator;

    [System.NonSerialized]
    public RectTransform xForm;

    float disableTime;

    void Awake()
    {
        xForm = GetComponent<RectTransform>();
        label = GetComponentInChildren<Text>();
        animator = GetComponent<Animator>();
    }

    void OnEnable()
    {
        disableTime = Time.time + timeEnabled;
        animator.SetTrigger("Show");
    }

    void Update()
    {
        if (Time.time> disableTime)
        {
            gameObject.SetActive(false);
        }
    }
}
