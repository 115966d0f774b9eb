/*
 * Shows one loaded banner file as a clickable UI element and passes clicks to the banner router.
 * `init` must run first: it stores the file that the click handler later passes on, and fills in
 * whatever image and label it can find.
 */
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Networking;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BannerButton : MonoBehaviour, IPointerClickHandler
{
    protected LoadedFile myFile;

    [SerializeField]
    protected Text text;

    [SerializeField]
    protected RawImage img;

    public void init(LoadedFile pFile)
    {
        myFile = pFile;
        // The image comes from the serialized field, then from this object, then from the first
        // RawImage among the children, inactive ones included. If none is found, the texture step
        // is skipped.
        if (img == null)
        {
            img = GetComponent<RawImage>();
            if (img == null)
            {
                RawImage[] tmpArray = GetComponentsInChildren<RawImage>(true);
                if (tmpArray.Length > 0)
                    img = tmpArray[0];
            }
        }

        if (img != null)
        {
            img.texture = myFile.asTexture;
        }
        // The label is found in the same order as the image, and is given the file's description
        // value.
        if (text == null)
        {
            text = GetComponent<Text>();
            if (text == null)
            {
                Text[] tmpArray = GetComponentsInChildren<Text>(true);
                if (tmpArray.Length > 0)
                    text = tmpArray[0];
            }
        }

        if (text != null)
        {
            text.text = myFile.GetValue(FileParam.DESCR);
        }
    }


    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // This passes on the file stored by `init`. A click before `init` runs sends the field's
        // default null.
        BannerRouter.ClickBanner(myFile);
    }
}
