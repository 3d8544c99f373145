using UnityEngine;

/// <summary>
/// Gestiona temporalmente la visibilidad de los íconos de nube y guardado local.
/// Los íconos se activan al guardar y desaparecen tras un tiempo determinado.
/// </summary>
public class StorageIconsController : MonoBehaviour
{
    // Evento estático para activar o forzar la visualización del ícono correspondiente.
    public static System.Action<StorageIcons> SetStorageIcons;

    [SerializeField] private float displayDuration = 2f;    // Duración visible del ícono
    [SerializeField] private float cooldownDuration = 3f;    // Tiempo de espera para que no se muestre de nuevo
    
    // Vistas individuales para nube y guardado local
    [SerializeField] private StorageIconView cloudView;
    [SerializeField] private StorageIconView localView;

    /// <summary>
    /// Initialize runs in this Awake and assumes each view's own Awake has already fetched its
    /// Image; Unity does not guarantee the order between objects.
    /// </summary>
    private void Awake()
    {
        // Inicializa los íconos
        cloudView.Initialize(displayDuration, cooldownDuration);
        // Both views share the same timings, so the cloud and local icons always follow one
        // schedule.
        localView.Initialize(displayDuration, cooldownDuration);

        // Se suscribe al evento
        SetStorageIcons += OnSetStorageIcon;
    }

    /// <summary>
    /// The event is static and outlives this object, so skipping the unsubscribe would leave a
    /// handler that calls into destroyed views.
    /// </summary>
    private void OnDestroy()
    {
        // Se desuscribe del evento 
        SetStorageIcons -= OnSetStorageIcon;
    }

    /// <summary>
    /// Es ejecutado cuando se dispara el evento
    /// </summary>
    private void OnSetStorageIcon(StorageIcons icon)
    {
        switch (icon)
        {
            case (StorageIcons.CloudIcon):
                cloudView.Trigger();
                break;
                
            case (StorageIcons.LocalIcon):
                localView.Trigger();
                break;
                
            // None hides both icons and also clears their cooldown, so the next save shows an icon
            // at once.
            case (StorageIcons.None):
                cloudView.ForceHide();
                localView.ForceHide();
                break;
        }
    }
}
