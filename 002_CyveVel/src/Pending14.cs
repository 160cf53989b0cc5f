// temporary: until issues 12/13 land
using System;

namespace CyveVel
{
    public class cSign
    {
        public void Init(string server, string db, string login, string pwd, string sslpwd) { throw new NotImplementedException(); }
        public void SignFile(string file, bool b) { throw new NotImplementedException(); }
    }
}
