/*
 * Stand-in for the multiplayer mod: the marker its networked objects carry.
 */
using UnityEngine;

namespace LabFusion.MonoBehaviours
{
    public class DestroyOnDisconnect : MonoBehaviour { }
}
