/*
 * Holds eleven string properties for a node, from Status and node to ssl_fingerprint. The
 * constructor sets every one to an empty string, so any field not assigned later reads as empty
 * rather than null.
 */
using System;

namespace RalraVel
{
    public class Node
    {
        public string Status { get; set; }
        public string Maxmem { get; set; }
        public string Mem { get; set; }
        public string disk { get; set; }
        public string Type { get; set; }
        public string MaxCPU { get; set; }
        public string id { get; set; }
        public string cpu { get; set; }
        public string maxdisk { get; set; }
        public string node { get; set; }
        public string ssl_fingerprint { get; set; }
        public Node()
        {
            Status = "";
            node = "";
            Maxmem = "";
            Mem = "";
            disk = "";
            Type = "";
            MaxCPU = "";
            id = "";
            cpu = "";
            maxdisk = "";
            ssl_fingerprint = "";
        }
    }
}
