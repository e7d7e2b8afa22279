/*
 * Holds one storage entry from a host's storage list and fills itself from element idx of the
 * "data" array of a parsed JSON reply. Fields default to empty strings and keep that value when
 * the entry lacks them. FromJSON never reads digest.
 */
using nsoftware.IPWorks;

namespace RalraVel {
  public  class Storage
  {
        public string content { get; set; }
        public string storage { get; set; }
        public string type { get; set; }
       
        public string digest {get;set;}
        public string path { get; set; }
        public string thinpool { get; set; }
        
        public string vgname { get; set; }

        public Storage() {
            content = "";
            storage = "";
            type = "";
            digest = "";
            path = "";
            thinpool = "";
            vgname = "";
        }

        /// <summary>
        /// Does nothing when json is null or idx is past the end, for example idx 3 on a
        /// three-element array.
        /// </summary>
        public void FromJSON( JSON json, int idx)
        {
            if (json != null && json.TryXPath("$.data[" + idx+ "]" ))
            {
                if(json.TryXPath("$.data[" + idx + "].content"))
                {
                    content = json.XText;
                }

                if (json.TryXPath("$.data[" + idx + "].storage"))
                {
                    storage = json.XText;
                }

                if (json.TryXPath("$.data[" + idx + "].type"))
                {
                    type = json.XText;
                }

                if (json.TryXPath("$.data[" + idx + "].path"))
                {
                    path = json.XText;
                }

                if (json.TryXPath("$.data[" + idx + "].thinpool"))
                {
                    thinpool = json.XText;
                }

                if (json.TryXPath("$.data[" + idx + "].vgname"))
                {
                    vgname = json.XText;
                }
            }
        }
  }
}
