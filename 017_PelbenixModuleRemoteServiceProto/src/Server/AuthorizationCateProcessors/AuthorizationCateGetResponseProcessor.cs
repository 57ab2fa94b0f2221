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
                case PackMsg.SignIn :
                    return SignIn(linker, requestPack);

                case PackMsg.Change_Password:
                    return ChangePassword(linker, requestPack);

                case PackMsg.User_List:
                    return ListUser(linker, requestPack);

                case PackMsg.Add_User:
                    return AddUser(linker, requestPack);

                case PackMsg.Update_User:
                    return UpdateUser(linker, requestPack);

                case PackMsg.Delete_User:
                    return DeleteUser(linker, requestPack);

                default:
                    log.Error("요청 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", requestPack.Category, requestPack.Msg);
                    return ResponseState.InvalidRequest;
            }
        }

        private ResponseState AddUser(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var newUser = requestPack.Get<User>();

            if(repo.FindAll<User>().Any(r => r.IdName == newUser.IdName))
            {
                return ResponseState.Exist;
            }
            else
            {
                repo.Add(newUser);
            }
            return ResponseState.Success;
        }
        private ResponseState UpdateUser(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var user = requestPack.Get<User>();
            repo.Update(user);
            return ResponseState.Success;
        }
        private ResponseState DeleteUser(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var userId = requestPack.Get<int>();
            repo.DeleteUser(userId);
            return ResponseState.Success;
        }
        private ResponseState SignIn(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var user = requestPack.Get<string>();
            var userList = repo.GetUser(user);
            var list_protoPack    =    ProtoPack.ResponseDataPack(requestPack, PackMsg.Login, PackType.UserList, userList);
            Send(linker, list_protoPack);
            return ResponseState.Success;
        }
        private ResponseState ListUser(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var userList = repo.FindAll<User>();
            var list_protoPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.Login_List, PackType.UserList, userList);
            Send(linker, list_protoPack);
            return ResponseState.Success;
        }
        private ResponseState ChangePassword(ILinker linker, ProtoPack requestPack)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var dicPassword = requestPack.Get<System.Collections.Generic.Dictionary<string, string>>();

            int key = Convert.ToInt32(dicPassword["id"]);
            string current = dicPassword["current"];
            string newPassword = dicPassword["new"];

            var user = repo.SelectById(key);
            
            if (AES.Encrypt(current) != user.Password)
            {
                return ResponseState.AuthorizationFail;
            }

            repo.ChangePassword(key, newPassword);
            return ResponseState.Success;
        }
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
