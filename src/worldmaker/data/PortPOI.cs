/*
 * Map object for a port at a fixed position. Its name and address both come from the same
 * localized port-name text. A full flag starts cleared and is switched by MarkFull and UnMarkFull.
 */
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
    public class PortPOI : IObjectOnMap
    {
        public Vector3 point;

        bool markFull = false;

        public PortPOI(Vector3 point)
        {
            this.point = point;
        }

        public string GetAddress()
        {
            return LocalizationEditor.LEManager.Get("text.descriptions.port_name");
        }

        public bool GetMarkFull()
        {
            return markFull;
        }

        public string GetName()
        {
            return LocalizationEditor.LEManager.Get("text.descriptions.port_name");
        }

        public Vector3 GetPoint()
        {
            return point;
        }

        public void MarkFull()
        {
            markFull = true;
        }

        public void UnMarkFull()
        {
            markFull = false;
        }

    }
}
