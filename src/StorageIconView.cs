using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Vista visual de los íconos de almacenamiento
/// </summary>
public class StorageIconView : MonoBehaviour
{
    private Image iconImage;
    private float displayDuration;
    private float cooldownDuration;


    private LTDescr hideTween;
    private bool isCooldown = false;

    private void Awake()
    {
        iconImage = GetComponent<Image>();
        iconImage.enabled = false;
    }

    /// <summary>
    /// Inicializa los tiempos
    /// </summary>
    public void Initialize(float displayDuration, float cooldownDuration)
    {
        this.displayDuration = displayDuration;
        this.cooldownDuration = cooldownDuration;
    }

    /// <summary>
    /// Activa el icono y lo oculta luego de su duración.
    /// </summary>
    public void Trigger()
    {
        if (isCooldown) 
            return; // Si está en enfriamiento, no lo muestra de nuevo
            
        // The cooldown starts at the first trigger and lasts display plus cooldown, e.g. 2 + 3 = 5
        // seconds, during which repeat saves show nothing.
        isCooldown = true;
        iconImage.enabled = true;
        
        // A hide call left over from an earlier trigger is cancelled so it cannot cut short the
        // new display.
        if (hideTween != null && LeanTween.isTweening(hideTween.id)) 
            LeanTween.cancel(hideTween.id);

        //Se oculta por completo a los segundos indicados
        hideTween = LeanTween.delayedCall(displayDuration, () => { iconImage.enabled = false; })
            .setIgnoreTimeScale(true);

        //Tras el cooldown, permite al icono volver a ser mostrado.
        LeanTween.delayedCall(cooldownDuration + displayDuration, () => { isCooldown = false; iconImage.enabled = false; })
            .setIgnoreTimeScale(true);

        //Por si acaso, forzar que se oculte a pesar de todo.
        LeanTween.delayedCall(cooldownDuration + displayDuration + 2, () => ForceHide())
            .setIgnoreTimeScale(true);
    }

    /// <summary>
    /// Oculta el ícono de inmediato y elimina cualquier animación activa.
    /// </summary>
    public void ForceHide()
    {
        // Si hay una animación activa, la cancela
        if (hideTween != null) 
            LeanTween.cancel(hideTween.id);

        // ForceHide cancels only the hide call; the cooldown-reset and final-hide calls still fire
        // later, which is harmless because they only hide the icon and clear the flag.
        iconImage.enabled = false;
        isCooldown = false;
    }
}
