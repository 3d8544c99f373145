using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wraps one Image of a fishing sequence slot: the key sprite or the effect drawn over it.
/// </summary>
public class SequencerReferences : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] Image _image;

    public void SetImageSprite(Sprite sprite)
    {
        GetImage();
        if (_image != null)
        {
            _image.sprite = sprite;
        }
    }

    /// <summary>
    /// Shows or hides the image only; the object stays active.
    /// </summary>
    public void SetEnableSprite(bool enable)
    {
        GetImage();
        if (_image != null)
        {
            _image.enabled = enable;
        }
    }

    /// <summary>
    /// An unassigned image is taken from this object.
    /// </summary>
    void GetImage()
    {
        if (_image == null)
        {
            _image = GetComponent<Image>();
        }
    }
}
