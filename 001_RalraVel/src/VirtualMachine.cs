/*
 * Holds one virtual machine's identity, state and usage counters, plus a nested Configuration with
 * agent flag, socket count, name and memory. The constructor sets each field to an empty string or
 * 0 and attaches a new Configuration, so Config starts non-null. SetConfig then replaces that
 * reference with whatever object it is given.
 */
using System;
using nsoftware.IPWorks;


namespace RalraVel
{
    public class VirtualMachine
    {

        public string vmid { get; set; }
        public string node { get; set; }
        public int pid { get; set; }
        public string Status { get; set; }
        public string Name { get; set; }
        public long Maxmem { get; set; }
        public long Mem { get; set; }
        public long disk { get; set; }
        public long maxdisk { get; set; }
        public int cpus { get; set; }
        public long uptime { get; set; }
        public long diskread { get; set; }
        public long diskwrite { get; set; }
        public long netin { get; set; }
        public long netout { get; set; }
        public Configuration Config { get; set; }
        public decimal cpu { get; set; }

     
        public VirtualMachine()
        {
          
            this.node = "";
            this.vmid = "";
            this.Status = "";
            this.pid = 0;
            Name = string.Empty;
            Config = new Configuration();
            this.Maxmem = 0;
            this.Mem = 0;
            this.disk = 0;
            this.maxdisk = 0;
            this.cpus = 0;
            this.uptime = 0;
            this.diskread = 0;
            this.diskwrite = 0;
            this.netin = 0;
            this.netout = 0;
            this.cpu = 0;
           
        }
    
    //config
        public class Configuration
        {
            
            public Configuration()
            {
                // Only Agent is set here; socket and memory default to 0, and name defaults to
                // null.
                this.Agent = 0;

            }
            public int Agent { get; set; }
            public int socket { get; set; }
            public string name { get; set; }

            public Int64 memory { get; set; }


        }

        /// <summary>
        /// Stores the given object itself, so later changes made through either reference are seen
        /// through both.
        /// </summary>
        public void SetConfig(Configuration config)
        {
            this.Config= config; 
        }
    }
}
