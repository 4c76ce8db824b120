// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime), which can't be had here: the room state is
// set by the host, and an RPC to the other clients is queued on every other copy of the view (another
// PhotonView with the same ViewID), to be delivered on that copy's next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; private set; }

        public Player(int actorNumber)
        {
            ActorNumber = actorNumber;
        }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { Others }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public static class PhotonNetwork
    {
        public static Realtime.Player LocalPlayer { get; set; }
        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; }
    }

    public class PhotonView : MonoBehaviour
    {
        private readonly Queue<KeyValuePair<string, object[]>> inbox = new Queue<KeyValuePair<string, object[]>>();
        public int ViewID;

        // This client's copy: the view with that id whose object is active.
        public static PhotonView Find(int viewID)
        {
            return AllViews().FirstOrDefault(v => v.ViewID == viewID && v.gameObject.activeInHierarchy);
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (PhotonView copy in AllViews().Where(v => v.ViewID == ViewID && v != this))
                copy.inbox.Enqueue(new KeyValuePair<string, object[]>(methodName, parameters));
        }

        private static IEnumerable<PhotonView> AllViews()
        {
            return StandIn.Scene.SelectMany(g => g.components.OfType<PhotonView>());
        }

        private void Update()
        {
            while (inbox.Count > 0)
            {
                KeyValuePair<string, object[]> rpc = inbox.Dequeue();
                foreach (MonoBehaviour b in gameObject.components.OfType<MonoBehaviour>())
                {
                    MethodInfo m = b.GetType().GetMethod(rpc.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (m != null && m.IsDefined(typeof(PunRPC)))
                        m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, rpc.Value, null);
                }
            }
        }
    }
}
