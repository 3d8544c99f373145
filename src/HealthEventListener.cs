/*
 * Watches character condition changes while enabled, and when a character enters the Dead state it
 * posts a win or lose action to the "actions" endpoint through ApiManager. Health change events
 * are subscribed to but ignored. Whether the dead character is the player is decided by a
 * substring of its GameObject name, not by CharacterType. OnEnable and OnDisable must stay paired
 * so the object stops listening when it is disabled.
 */
using GallaTix.Common;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HealthEventListener : MonoBehaviour, MMEventListener<HealthChangeEvent>,
    MMEventListener<MMStateChangeEvent<CharacterStates.CharacterConditions>>
{
    //This method is called when the object is enabled
    void OnEnable()
    {
        //We start listening for health change and character condition events. When one gets triggered, the object executes what's inside OnMMEvent
        this.MMEventStartListening<HealthChangeEvent>();
        this.MMEventStartListening<MMStateChangeEvent<CharacterStates.CharacterConditions>>();
    }

    //This method is called when the object is disabled
    void OnDisable()
    {
        this.MMEventStopListening<HealthChangeEvent>();
        this.MMEventStopListening<MMStateChangeEvent<CharacterStates.CharacterConditions>>();
    }

    /// <summary>
    /// Required by the listener interface; health changes do nothing here, and only the Dead
    /// condition below leads to a report.
    /// </summary>
    public void OnMMEvent(HealthChangeEvent healthChangeEvent)
    {
    }

    public void OnMMEvent(MMStateChangeEvent<CharacterStates.CharacterConditions> stateChangeEvent)
    {
        if (stateChangeEvent.NewState == CharacterStates.CharacterConditions.Dead)
        {
            // A dead target with no Health component is skipped, so no action is posted for it.
            Health playerHealth = stateChangeEvent.Target.GetComponent<Health>();
            if (playerHealth != null) HandleDeath(playerHealth);
        }
    }

    private void HandleDeath(Health affectedHealth)
    {
        // A name match posts Lose with type Lifes; any other death counts as the player's win and
        // posts Win with type Fight.
        bool isPlayer = affectedHealth.gameObject.name.Contains("New_Player_Cash");
       
        string action = isPlayer ? Actions.Lose.ToString() : Actions.Win.ToString();
        string type = isPlayer ? Types.Lifes.ToString() : Types.Fight.ToString();
        SendDeathDataToAPI(type, action);
    }

    void SendDeathDataToAPI(string type, string action)
    {
        // Besides type and action, the payload carries the active scene name, the current save id
        // and the application version as sourceId.
        ActionData actionData = new ActionData
        {
            type = type,
            action = action,
            scene = SceneManager.GetActiveScene().name,
            save_id = GameDataSaveLoaderController.SaveId,
            sourceId = Application.version
        };
        string jsonData = JsonUtility.ToJson(actionData);
        ApiManager.Instance.PostRequest("actions", jsonData);
    }
}
