using System;
using UnityEngine;

namespace IxmeZa.SDK.Module.Component
{
    /// <summary>
    /// Base of every Torrero scene component: each one carries an ObjectID that the platform uses
    /// to find it; ComponentCreator asks for a new one when it is empty.
    /// </summary>
    public class TorreroBaseComponent : MonoBehaviour
    {
        public string ObjectID;

        public void GenerateID()
        {
            ObjectID = Guid.NewGuid().ToString("N");
        }
    }
}
