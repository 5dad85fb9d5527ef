/*
 * A console driver for the Users service that looks up a user with an admin id, sets a new
 * password on that record and prints the result, then reads it back with the user's own id.
 */
using System;
using edu.zennelor.Zaldetor.Services;
using edu.zennelor.Zaldetor.Util;

namespace debugCL
{
    class Program
    {
        private const long DUMMYID = 1824103741;
        private const long ADMINDUMMYID = 1665953650;


        static void Main(string[] args)
        {
            JobServiceTest();
        }

        static void JobServiceTest()
        {
        }

        static void UsersServiceTest()
        {
            Users users = new Users();
            // The filter names DUMMYID, so the admin call fetches that user's records.
            CJUser[] lstUser = users.GetUsers(ADMINDUMMYID, "x", "wsid : " + DUMMYID);
            // An empty result array makes this index throw IndexOutOfRangeException.
            CJUser userToAdd = lstUser[0];
            Console.WriteLine(CJUserHelper.CJUser2String(userToAdd));
            userToAdd.Password = "x";
            Console.WriteLine("UPDATE: " + users.UpdateAccount(ADMINDUMMYID, "x", userToAdd));

            // The empty filter with the user's own id reads back the records after the update.
            lstUser = users.GetUsers(DUMMYID, "x", "");


            userToAdd = lstUser[0];
            Console.WriteLine(CJUserHelper.CJUser2String(userToAdd));
        }
    }
}
