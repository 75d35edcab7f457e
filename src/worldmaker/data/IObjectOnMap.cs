/*
 * A map object with a point, address and name, plus a full flag that can be set, read and cleared.
 */
using UnityEngine;

namespace com.drarezo.worldmaker.data {
    public interface IObjectOnMap {
        Vector3 GetPoint();
        string GetAddress();
        string GetName();
        void MarkFull();
        bool GetMarkFull();
        void UnMarkFull();
	}
}
