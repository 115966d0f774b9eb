using UnityEngine;
using UnityEngine.UI;

public class ColorChanger : MonoBehaviour {
    public Color[] Colors;
    public int timer;
    float tm;
    public Image image;
    public Animation animation;

    /// <summary>
    /// Steps to the next colour every timer seconds, wrapping at the end; separately plays the
    /// animation every 5 to 30 seconds.
    /// </summary>
    void Update()
    {
      
        
        tm-=Time.deltaTime;
        if(tm<0)
        {
            tm=timer;
                cno++;
                if(cno>=Colors.Length)cno=0;
                image.color=Colors[cno];
        
        }

        tm2-=Time.deltaTime;
        if(tm2<0)
        {
            tm2 = Random.Range(5,30);
            animation.Play();
        }
    }

    int cno = 0;
    float tm2;
}
