#if UNITY_EDITOR
using UnityEditor.Build.Content;
#endif
using System;
using UnityEngine;
using UnityEngine.UI;

public class DG_FPS : MonoBehaviour
{
    public bool debug = true;

    float deltaTime;
    float cooldown;
    float msec;
    public float fps;
    Text fps_text;

    private void Start()
    {
        if (debug)
            fps_text = GetComponentInChildren<Text>();
        else
            gameObject.SetActive(false);
    }

    private void Update()
    {
        if (Time.deltaTime == 0)
            return;

        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        cooldown -= Time.deltaTime;

        if(cooldown <= 0)
        {
            fps = 1.0f / deltaTime;

            if (debug)
                fps_text.text = System.Math.Round(fps, 2).ToString();


            cooldown = 1f;
        }
    }
}
