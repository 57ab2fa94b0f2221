using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using NLog;

namespace Pelbenix.Linkers
{
    /// <summary>
    /// 독립적으로 생성된 Linker들의 그룹을 생성하고 통합 관리하는 클래스
    /// </summary>
    public class LinkerGroup
    {
        /// <summary>
        /// Shared by every group instance; entries carry the linker handle and the group Guid so
        /// instances can be told apart.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public delegate void LinkHandler(LinkerGroup linkerGroup, ILinker linker);
        public delegate void MsgReadedHandler(LinkerGroup linkerGroup, ILinker linker, IReadMessage readMsg);
        public delegate void MsgWriteHandler(LinkerGroup linkerGroup, ILinker linker, IWriteMessage writeMsg);

        /// <summary>
        /// LinkerGroup의 ID
        /// </summary>
        public Guid Guid { get; private set; }

        /// <summary>
        /// 그룹에 등록된 Linker 개수
        /// </summary>
        public int Count => _linkerHandles.Count;

        /// <summary>
        /// Keyed by linker handle, so one handle can be in the group at most once; a second Add
        /// with the same handle is refused.
        /// </summary>
        private readonly ConcurrentDictionary<int, ILinker> _linkerHandles = new ConcurrentDictionary<int, ILinker>();

        /// <summary>
        /// LinkerGroup 객체 생성자
        /// </summary>
        public LinkerGroup()
        {
            Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Linker객체를 Group에 추가한다. <b>* 수정 20150822</b>
        /// </summary>
        /// <param name="linker">추가 할 Linkder 객체</param>
        public void Add(ILinker linker)
        {
            // Listeners are never grouped; a listener only accepts connections and cannot send, so
            // Publish would gain nothing from it.
            if (linker.IsListener)
                return;

            // Handlers are attached only when the add succeeds, so a duplicate add never
            // subscribes the group twice to one linker.
            if (_linkerHandles.TryAdd(linker.Handle, linker))
            {
                RegistEvents(linker);
                log.Debug("Linker({0}) add to Group({1}) success.", linker.Handle, Guid);
            }
            else
            {
                log.Warn("Linker({0}) add to Group({1}) failure.", linker.Handle, Guid);
            }
        }

        /// <summary>
        /// Linker객체를 Group에서 제거한다. <b>* 수정 20150822</b>
        /// </summary>
        /// <param name="linker">제거할 Linker 객체</param>
        public void Remove(ILinker linker)
        {
            log.Debug("remove {0}", linker);

            // Handlers are detached from the stored instance, which is the one they were attached
            // to, not from the argument.
            if (_linkerHandles.TryRemove(linker.Handle, out var temp))
            {
                RemoveEvents(temp);
                log.Debug("Linker({0}) remove from Group({1}) success.", linker.Handle, Guid);
            }
            else
            {
                log.Warn("Linker({0}) remove from Group({1}) failure.", linker.Handle, Guid);
            }
        }

        /// <summary>
        /// 그룹에 포함 된 모든 Linker 들의 Release를 수행한다.<b>* 수정 20150822</b>
        /// </summary>
        public void ReleaseAll()
        {
            // Handlers are detached before Release so the releasing event does not call back into
            // Remove while the group is being emptied.
            foreach (var linker in _linkerHandles.Values)
            {
                RemoveEvents(linker);
                linker.Release();
            }
            // Clear runs after the loop; a linker added by another thread during the loop would be
            // dropped without being released.
            _linkerHandles.Clear();
        }

        /// <summary>
        /// 그룹에 포함된 모든 Linker들에 데이터를 보낸다.<b>* 수정 20150822</b>
        /// </summary>
        /// <param name="wmsg">송신할 데이터</param>
        public void Publish(IWriteMessage wmsg)
        {
            // Sends to a snapshot-free enumeration of the concurrent dictionary; an empty group
            // sends nothing and raises no error.
            foreach (var linker in _linkerHandles.Values)
            {
                linker.WriteMessage(wmsg);
            }
        }
        
        #region Event 추가

        /// <summary>
        /// 그룹에 포함된 Linker가 종료되었을 때 발생하는 이벤트
        /// </summary>
        public event LinkHandler LinkClosed;

        /// <summary>
        /// 그룹에 포함된 Linker가 해제중일 때 발생하는 이벤트
        /// </summary>
        public event LinkHandler LinkReleasing;

        /// <summary>
        /// 그룹에 포함된 Linker가 Write 요청에 대한 송신 완료 되었을 때 발생하는 이벤트
        /// </summary>
        public event MsgWriteHandler WriteCompete;

        /// <summary>
        /// 그룹에 포함된 Linker가 Read 요청한 수신이 완료되었을 때 발생하는 이벤트
        /// </summary>
        public event MsgReadedHandler ReadCompeted;
        #endregion

        #region Notify Event 추가
        
        /// <summary>
        /// Link가 종료중일 때, 연결된 응용프로그램에게 알리는 함수
        /// </summary>
        /// <param name="linker">종료된 Linker</param>
        protected virtual void NotifyLinkerClosed(ILinker linker)
        {
            log.Trace("notify link closed.");
            LinkClosed?.Invoke(this, linker);
        }
       /// <summary>
       /// Link가 해제중일 때, 연결된 응용프로그램에게 알리는 함수
       /// </summary>
       /// <param name="linker">해제중인 Linker</param>
        protected virtual void NotifyLinkerReleasing(ILinker linker)
        {
            log.Trace("notify link releasing");
            LinkReleasing?.Invoke(this, linker);
        }

        /// <summary>
        /// Read 요청한 수신이 완료되었을 때, 연결된 응용프로그램에게 알리는 함수
        /// </summary>
        /// <param name="linker"></param>
        /// <param name="readMsg"></param>
        protected virtual void NotifyReadCompeted(ILinker linker, IReadMessage readMsg)
        {
            log.Trace("notify read complete.");
            // Exceptions from application handlers are logged and swallowed so they do not
            // propagate back into the linker that raised the event.
            try
            {
                ReadCompeted?.Invoke(this, linker, readMsg);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }
        /// <summary>
        /// Write 요청에 대한 송신이 완료되었을 때, 연결된 응용프로그램에게 알리는 함수
        /// </summary>
        /// <param name="linker"></param>
        /// <param name="writeMsg"></param>
        protected virtual void NotifyWriteCompete(ILinker linker, IWriteMessage writeMsg)
        {
            log.Trace("notify write complete.");
            try
            {
                WriteCompete?.Invoke(this, linker, writeMsg);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }
        #endregion

        #region 하위 객체 이벤트 핸들러

        private void LinkerOnLinkClosed(ILinker linker)
        {
            NotifyLinkerClosed(linker);
        }

        /// <summary>
        /// The application is told first, then the linker leaves the group; a handler can still see
        /// the linker in Count while it runs.
        /// </summary>
        private void LinkerOnLinkReleasing(ILinker linker)
        {
            NotifyLinkerReleasing(linker);
            // Removal also detaches the group's handlers, so later events from this linker no
            // longer reach the group.
            Remove(linker);
        }

        private void LinkerOnWriteCompleted(ILinker linker, IWriteMessage writeMsg)
        {
            NotifyWriteCompete(linker, writeMsg);
        }

        private void LinkerOnReadCompleted(ILinker linker, IReadMessage readMsg)
        {
            NotifyReadCompeted(linker, readMsg);
        }

        #endregion

        #region private method 
        /// <summary>
        /// linker에 event 핸들러를 연결
        /// </summary>
        /// <param name="linker">핸들러 연결할 Linkder</param>
        private void RegistEvents(ILinker linker)
        {
            linker.ReadCompleted += LinkerOnReadCompleted;
            linker.WriteCompleted += LinkerOnWriteCompleted;
            linker.LinkReleasing += LinkerOnLinkReleasing;
            linker.LinkClosed += LinkerOnLinkClosed;
        }
        /// <summary>
        /// linker에 event 핸들러의 연결을 제거한다.
        /// </summary>
        /// <param name="linker">핸들러 제거할 Linker</param>
        private void RemoveEvents(ILinker linker)
        {
            linker.ReadCompleted -= LinkerOnReadCompleted;
            linker.WriteCompleted -= LinkerOnWriteCompleted;
            linker.LinkReleasing -= LinkerOnLinkReleasing;
            linker.LinkClosed -= LinkerOnLinkClosed;
        }
        #endregion


    }
}
