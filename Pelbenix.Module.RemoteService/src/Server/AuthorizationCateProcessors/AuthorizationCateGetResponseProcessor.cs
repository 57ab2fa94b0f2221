/*
 * Routes sign-in and user-management requests by message code to handlers that work on the
 * InfoRepository from ServerContext. SignIn and ListUser write a reply pack on the linker. Add,
 * update, delete and password change report their outcome only through the returned ResponseState.
 * An unknown code is logged and answered with NOT_SUPPORT_SERVICE.
 */
using System;
using System.Linq;
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.DataAccessLayer.Alarm;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;
using Pelbenix.Linkers;

namespace Pelbenix.Module.RemoteService.Protobuf.Server.AuthorizationCateProcessors
{
    internal class AuthorizationCateGetResponseProcessor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public ResponseState Response(ILinker linker, ProtoPack requestPack)
        {
            switch(requestPack.Msg)
            {
                case PackMsg.REQ_SignIn :
                    return SignIn(linker, requestPack);

                case PackMsg.REQ_ChangePassword:
                    return ChangePassword(linker, requestPack);

                case PackMsg.REQ_ListUser:
                    return ListUser(linker, requestPack);

                case PackMsg.REQ_AddUser:
                    return AddUser(linker, requestPack);

                case PackMsg.REQ_UpdateUser:
                    return UpdateUser(linker, requestPack);

                case PackMsg.REQ_DeleteUser:
                    return DeleteUser(linker, requestPack);

                default:
                    log.Error("요청 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", requestPack.Category, requestPack.Msg);
                    return ResponseState.NOT_SUPPORT_SERVICE;
            }
        }

        /// <summary>
        /// Checks for duplicates by scanning every stored user for the same IdName. On a match it
        /// returns EXISTS and stores nothing.
        /// </summary>
        private ResponseState AddUser(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var newUser = requestPack.Get<User>();

            if(repo.FindAll<User>().Any(r => r.IdName == newUser.IdName))
            {
                return ResponseState.EXISTS;
            }
            else
            {
                repo.Add(newUser);
            }
            return ResponseState.SUCCESS;
        }
        /// <summary>
        /// Passes the received User to the repository as is, with no existence check in this
        /// method.
        /// </summary>
        private ResponseState UpdateUser(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var user = requestPack.Get<User>();
            repo.Update(user);
            return ResponseState.SUCCESS;
        }
        /// <summary>
        /// The payload is just the integer key of the user to delete.
        /// </summary>
        private ResponseState DeleteUser(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var userId = requestPack.Get<int>();
            repo.DeleteUser(userId);
            return ResponseState.SUCCESS;
        }
        /// <summary>
        /// The payload is a user name string, and whatever GetUser returns for it is sent back. No
        /// password is compared in this method.
        /// </summary>
        private ResponseState SignIn(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var user = requestPack.Get<string>();
            var userList = repo.GetUser(user);
            var list_protoPack    =    ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_SignIn, PackType.Authorization, userList);
            Send(linker, list_protoPack);
            return ResponseState.SUCCESS;
        }
        private ResponseState ListUser(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var userList = repo.FindAll<User>();
            var list_protoPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_ListUser, PackType.Authorization, userList);
            Send(linker, list_protoPack);
            return ResponseState.SUCCESS;
        }
        /// <summary>
        /// Expects a string dictionary with the keys id, current and new. A missing key throws
        /// KeyNotFoundException, and a non-numeric id throws FormatException from Convert.ToInt32.
        /// </summary>
        private ResponseState ChangePassword(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var dicPassword = requestPack.Get<System.Collections.Generic.Dictionary<string, string>>();

            int key = Convert.ToInt32(dicPassword["id"]);
            string current = dicPassword["current"];
            string newPassword = dicPassword["new"];

            var user = repo.SelectById(key);
            
            // The stored password is compared with the AES-encrypted form of the submitted current
            // password, so it only matches a value stored in that encrypted form.
            if (AES.Encrypt(current) != user.Password)
            {
                return ResponseState.NOT_MATCHING;
            }

            // The new password is handed over as received, and any encryption of it is left to
            // ChangePassword.
            repo.ChangePassword(key, newPassword);
            return ResponseState.SUCCESS;
        }
        /// <summary>
        /// Logs the pack's category, message and type, then serializes it and writes it with its
        /// byte length.
        /// </summary>
        private static void Send(ILinker linker, ProtoPack pack)
        {
            log.Trace("Send [{0} / {1} / {2}]", pack.Category, pack.Msg, pack.Type);
            byte[] m_Data = ProtoPack.Serialize(pack);
            var wMsg = new WriteMessage();
            wMsg.MessageData = m_Data;
            wMsg.MsgSize = m_Data.Length;
            linker.WriteMessage(wMsg);
        }
    }
}
