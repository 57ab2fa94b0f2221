/*
 * Holds the logged-in user's details in one process-wide instance and checks commands against the
 * user's permissions. Instance creates the object on first use under a lock with a double null
 * check, and the field is volatile so other threads see the finished object. CheckAuthorization
 * consults Authorization only when UseAuthorization is true; otherwise every check passes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Pelbenix.Bms.Util;
using System.Windows.Forms;

namespace Pelbenix.Bms.Util
{
    public class UserSession
    {
        private static volatile UserSession instance = null;
        private static object syncRoot = new object();

        public int Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public int? GroupId { get; set; }
        public string Phone { get; set; }
        public string EMail { get; set; }
        public string GroupName { get; set; }
        public string Authorization { get; set; }

        // UseAuthorization = true なら、ローカルで採用する
        public bool? UseAuthorization { get; set;}

        private UserSession() { }

        public void Clear()
        {
            // Resets the identity fields, with -1 as the no-user Id; UseAuthorization keeps its
            // value, so the authorization mode survives a Clear.
            Id = -1;
            Name = null;
            Password = null;
            GroupId = null;
            Phone = null;
            EMail = null;
            GroupName = null;
            Authorization = null;
        }

        public static UserSession Instance
        {
            get
            {
                if(instance == null)
                {
                    lock(syncRoot)
                    {
                        if(instance == null)
                        {
                            instance = new UserSession();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// 認証チェック
        /// コマンドを実行する前にこのチェックを通す
        /// </summary>
        public bool CheckAuthorization(Definitions.Authorization authorization)
        { 
            // Matching is a substring test on the permission's integer text; e.g. value 3 passes
            // when Authorization contains the text "3". A null Authorization denies, and a denial
            // shows a message box before returning false.
            var result = UseAuthorization.GetValueOrDefault(false) ? (Authorization?.Contains(((int)authorization).ToString())) ?? false : true;

            if (!result)
            {
                MessageBox.Show("Disabled by user permission settings.");
            }

            return result;
        }
    }
}
