/*
 * Holds a Vector3 as three public floats so it can be serialized, converting to and from Vector3
 * with SetVector3 and GetVector3.
 */
using UnityEngine;

[System.Serializable]
public class SerializableVector3 {
    public float x;
    public float y;
    public float z;

    public void SetVector3(Vector3 vector3) {
        this.x = vector3.x;
        this.y = vector3.y;
        this.z = vector3.z;
    }

    public Vector3 GetVector3() {
        return new Vector3(x, y, z);
    }
}
