/*
 * Holds one user record as four public read-write properties, each backed by its own private
 * field. UserController builds a list of these, and JqGridHelper reads the properties by name
 * through reflection.
 */
using System;
using System.Web;

namespace jqGridSample.Controllers
{
    public class User
    {
        private Guid _id;
        private string _name;
        private string _password;
        private string _mail;

        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string Mail
        {
            get { return _mail; }
            set { _mail = value; }
        }
    }
}
