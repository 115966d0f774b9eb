/*
 * Swaps an Image through Colors every timer seconds and plays an Animation after random pauses,
 * each driven by its own countdown in Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorChanger : MonoBehaviour {
    public Color[] Colors;
    public int timer;
    float colorTimer;
    public Image image;
    public Animation animation;

    void Update()
    {
      
        
        colorTimer-=Time.deltaTime;
        if(colorTimer<0)
        {
            colorTimer=timer;
                colorIndex++;
                if(colorIndex>=Colors.Length)colorIndex=0;
                image.color=Colors[colorIndex];
        
        }

        animationTimer-=Time.deltaTime;
        if(animationTimer<0)
        {
            // The int overload of Random.Range excludes the upper bound, so the next play comes 5
            // to 29 seconds later.
            animationTimer = Random.Range(5,30);
            animation.Play();
        }
    }

    int colorIndex = 0;
    float animationTimer;
}
