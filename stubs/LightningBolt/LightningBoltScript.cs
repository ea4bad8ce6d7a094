// Stand-in for Lightning Bolt Effect (Digital Ruby): plain stand-in, holds the bolt's end points and draws nothing.
using UnityEngine;

namespace DigitalRuby.LightningBolt
{
    public class LightningBoltScript : MonoBehaviour
    {
        public Vector3 StartPosition;
        public Vector3 EndPosition;
    }
}
