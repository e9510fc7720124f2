/*
 * Tally for one answer position: indexGate is the 0–3 slot and countChoose is how often it was
 * picked.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.TNKS
{
    public class Gate
    {
        public int indexGate;
        public int countChoose;
    }
}
