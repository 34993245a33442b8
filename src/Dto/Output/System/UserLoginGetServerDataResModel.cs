/*
 * Gathers the data returned at login: user details, server identity, registration state, server
 * configuration pairs, user permission pairs and ERP configuration pairs. Each property getter
 * creates an empty object or list on first read when its backing field is null, so callers can
 * read or add without null checks. A property may be set to null, and the next read then replaces
 * it with a fresh empty instance.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.System
{
    public class UserLoginGetServerDataResModel
    {
        private Userdata _userdata;
        private Serverdata _serverdata;
        private Regdata _regdata;
        private List<Serverconfig> _serverconfig;
        private List<Userlimitlist> _userlimitlist;
        public Userdata userdata
        {
            // Stores the new Userdata in the field before returning it, so later reads get the
            // same instance and changes made to it persist.
            get { return _userdata ?? (_userdata = new Userdata()); }
            set { _userdata = value; }
        }
        public Serverdata serverdata
        {
            get { return _serverdata ?? (_serverdata = new Serverdata()); }
            set { _serverdata = value; }
        }
        public Regdata regdata
        {
            get { return _regdata ?? (_regdata = new Regdata()); }
            set { _regdata = value; }
        }
        public List<Serverconfig> serverconfig
        {
            get { return _serverconfig ?? (_serverconfig = new List<Serverconfig>()); }
            set { _serverconfig = value; }
        }
        public List<Userlimitlist> userlimitlist
        {
            get { return _userlimitlist ?? (_userlimitlist = new List<Userlimitlist>()); }
            set { _userlimitlist = value; }
        }
        public List<erpserverconfig> erpserverconfig
        {
            get { return _erpserverconfig ?? (_erpserverconfig = new List<erpserverconfig>()); }
            set { _erpserverconfig = value; }
        }
        private List<erpserverconfig> _erpserverconfig;
    }

    public class Userdata
    {
        public string loginid { get; set; }
        public string username { get; set; }
        public string systype { get; set; }
        public string mobile { get; set; }
        public string erpuserid { get; set; }
        public string erpusername { get; set; }

    }

    public class Serverdata
    {
        public string protag { get; set; }
        public string prover { get; set; }
        public string editionname { get; set; }
        public string serverversion { get; set; }

    }

    public class Serverconfig
    {
        public string configkey { get; set; }
        public string configvalue { get; set; }

    }

    public class Userlimitlist
    {
        public string limitid { get; set; }
        public string limitvalue { get; set; }

    }

    /// <summary>
    /// Has the same key and value shape as Serverconfig but is a separate type, so the two lists
    /// cannot be mixed.
    /// </summary>
    public class erpserverconfig
    {
        public string configkey { get; set; }
        public string configvalue { get; set; }

    }
    /// <summary>
    /// Registration values, including enddate, are kept as plain strings.
    /// </summary>
    public class Regdata
    {
        public string regstatus { get; set; }
        public string paytype { get; set; }
        public string regusernum { get; set; }
        public string enddate { get; set; }
    }
}
