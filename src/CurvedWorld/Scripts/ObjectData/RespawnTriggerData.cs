using System;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
public class RespawnTriggerData : TriggerObjectData
{
    public static RespawnTriggerData CreateRespawnZone()
    {
        RespawnTriggerData respawnZone = new GameObject("Respawn").AddComponent<RespawnTriggerData>();
        respawnZone.layer = 17;
        respawnZone.tag = "Respawn";
        return respawnZone;
    }
}
