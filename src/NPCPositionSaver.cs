using UnityEngine;
using MoreMountains.Tools;


// Class used to save and retrieve the position of an NPC in the scene
public class NPCPositionSaver : MMPersistentBase
{
    // Set the position of the NPC in the scene
    protected virtual void SetPosition(Vector3 position)
    {
        transform.position = position;
    }

    // Save the position of the NPC in the scene in JSON format
    public override string OnSave()
    {
        // Only world position is saved, as three floats; rotation and scale are neither stored nor
        // restored.
        return JsonUtility.ToJson(new SerializableVector3
        {
            x = transform.position.x,
            y = transform.position.y,
            z = transform.position.z
        });
    }


    // Get the position of the NPC in the scene from the JSON data it is stored in
    public override void OnLoad(string data)
    {
        // With no saved data the NPC keeps its current scene position.
        if (data == null) return;
         SerializableVector3 loadedData = JsonUtility.FromJson<SerializableVector3>(data);
        Vector3 position = new Vector3(loadedData.x, loadedData.y, loadedData.z);

        SetPosition(position);
    }
}
