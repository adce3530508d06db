/*
 * Holds the host name, domain name, answer list and server list of one lookup; Reset empties all
 * four in place so the same instance and lists can be reused.
 */
using System.Collections;

namespace BrataBex
{
    public class LookupState
    {
        public string HostName = "";
        public string DomainName = "";
        public ArrayList Answers = new ArrayList();
        public ArrayList Servers = new ArrayList();            
        
        public LookupState()
        {
        }

        public void Reset()
        {
            HostName = "";
            DomainName = "";
            Servers.Clear();
            Answers.Clear();
        }
    }
}
