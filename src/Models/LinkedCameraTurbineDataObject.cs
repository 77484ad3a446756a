/*
 * Keeps a shared, replaceable list of LinkedCameraTurbinelist entries, reached through Instance,
 * which builds the object on its first read and then keeps returning it.
 */
using System.Collections.Generic;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models
{
  public  class LinkedCameraTurbineDataObject
    {
        /// <summary>
        /// Starts empty, so readers get an empty list rather than null.
        /// </summary>
        private List<LinkedCameraTurbinelist> _cameraTurbinelist = new List<LinkedCameraTurbinelist>();

        public List<LinkedCameraTurbinelist> CameraTurbinelist
        {
            get { return _cameraTurbinelist; }
            // Replaces the whole list, so assigning null makes later reads return null.
            set { _cameraTurbinelist = value; }
        }
        private static LinkedCameraTurbineDataObject instance;
        public static LinkedCameraTurbineDataObject Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LinkedCameraTurbineDataObject();
                }
                return instance;
            }
        }

    }
}
