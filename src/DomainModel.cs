/*
 * Holds the managers for one domain model and makes that model the current one in
 * DomainModelCallContext while it lives. Building a model stores it under a fixed key and
 * remembers any model that was already current; Dispose puts that earlier model back and disposes
 * the managers. A manager can be found by its own type, in which case it is created through
 * TypeAccessor with the model as its only init parameter, or by entity type, which reads the
 * entity's ManagerAttribute and then uses the same manager-type cache. The thread helpers capture
 * the current model and install it on the worker before running the delegate.
 */
using System;
using System.Security.Principal;
using System.Collections.Generic;

using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using DomainModel.Core.Context;
using DomainModel.Core.Diagnostics;
using DomainModel.Core.Searching;
using System.Threading;
using System.Diagnostics;

namespace DomainModel.Core
{
    public abstract class DomainModel : IDisposable, ISupportsKey
    {
        #region Nested Classes
        /// <summary>
        /// Holds what a worker needs: the model to install, the delegate, and its argument. State
        /// stays null with the two-argument constructor.
        /// </summary>
        private class ThreadStartInfo
        {
            public readonly DomainModel DomainModel;

            public readonly ParameterizedThreadStart ThreadStart;

            public readonly object State;

            public ThreadStartInfo( DomainModel dm, ParameterizedThreadStart ts )
            {
                this.DomainModel = dm;
                this.ThreadStart = ts;
            }

            public ThreadStartInfo( DomainModel dm, ParameterizedThreadStart ts, object state )
            {
                this.DomainModel = dm;
                this.ThreadStart = ts;
                this.State = state;
            }
        }
        #endregion


        /// <summary>
        /// Slot name in DomainModelCallContext shared by Current, SetCurrent, RestoreOriginal and
        /// StartWorker.
        /// </summary>
        private const string CONTEXT_KEY = "__Current__DomainModel__";

        private Key m_id;

        /// <summary>
        /// Maps an entity type to its manager. The values are references taken from
        /// m_managerTypeMap, so several entity types can share one instance.
        /// </summary>
        private Dictionary<Type,IManager> m_managers;

        /// <summary>
        /// Maps a manager type to the single instance this model creates for it. Dispose disposes
        /// only the values held here.
        /// </summary>
        private Dictionary<Type, IManager> m_managerTypeMap;

        /// <summary>
        /// The model that was current when this one was built, or null. Dispose puts it back.
        /// </summary>
        private DomainModel m_originalContextModel;

        protected DomainModel()
        {
            m_id = new Key( Guid.NewGuid() );
            m_managers = new Dictionary<Type,IManager>();
            m_managerTypeMap = new Dictionary<Type,IManager>();
            // Runs in the constructor, so creating a model replaces the current model until it is
            // disposed.
            this.SetCurrent();
        }

        public IManager this[ Type type ]
        {
            get
            {
                IManager retVal = null;
                // Looked up and added under one lock, so two threads asking for a new type
                // create and add its entry once.
                lock ( this )
                {
                    // Nothing is cached for an entity type that has no ManagerAttribute, so each
                    // lookup of that type throws again.
                    if ( !m_managers.TryGetValue(type, out retVal ) )
                        retVal = this.CreateManagerFromBizEntityType( type );
                }
                return retVal;
            }
        }

        [DebuggerStepThrough]
        public T GetManager<T>()
                where T : class, IManager
        {
            // Returns null rather than throwing when the manager that is found is not a T.
            return this.GetManager( typeof(T) ) as T;
        }

        public ISearchEngine GetSearchEngine<T>()
            where T : DomainEntity
        {
            // Returns null when the entity's manager does not implement ISearchEngine. A missing
            // ManagerAttribute still throws.
            return this[typeof(T)] as ISearchEngine;
        }

        /// <summary>
        /// Returns the current DomainModel object for this thread.
        /// </summary>
        public static DomainModel Current
        {
            get { return (DomainModel)DomainModelCallContext.Current.GetData(CONTEXT_KEY); }
        }

        /// <remarks>AllowPublicCallers</remarks>
        public static Thread CreateThread(ParameterizedThreadStart start)
        {
            // Captures the caller's current model before the thread starts so StartWorker can
            // install it there. State is null for this overload.
            ThreadStartInfo info = new ThreadStartInfo( DomainModel.Current, start );
            Thread t = new Thread( StartWorker );
            t.Start( info );
            return t;
        }

        /// <remarks>AllowPublicCallers</remarks>
        public static void CreateQueuedThread(ParameterizedThreadStart start, object state)
        {
            ThreadStartInfo info = new ThreadStartInfo( DomainModel.Current, start, state );
            // Works like CreateThread but runs on a pool thread with the given state, and returns
            // no handle to wait on.
            ThreadPool.QueueUserWorkItem( StartWorker, info );

        }

        public static InitContext CreateInitContext( DomainModel model )
        {
            // Has the same single-parameter shape that GetManager builds. DataAccessorBase's
            // constructor reads it back as Parameters[0].
            return new InitContext{ Parameters = new object[] { model }};
        }

        private static void StartWorker(object startObj)
        {
            ThreadStartInfo info = startObj as ThreadStartInfo;
            // Installs the captured model before the delegate runs. It is null if no model was
            // current when the work was created.
            DomainModelCallContext.Current.SetData(CONTEXT_KEY, info.DomainModel);
            info.ThreadStart.Invoke(info.State);
        }

        private IManager CreateManagerFromBizEntityType( Type type )
        {
            ManagerAttribute attr = TypeHelper.GetFirstAttribute(type, typeof(ManagerAttribute)) as ManagerAttribute;
            if ( attr == null )
                throw new ArgumentOutOfRangeException("type", string.Format("Specified Type {0} does not provider ManagerAttribute metadata", type.FullName));

            // Goes through the manager-type cache, so two entity types that name the same manager
            // share one instance.
            IManager retVal = this.GetManager( attr.ManagerType );
            // The indexer already holds this lock when it calls here. Monitor locks are reentrant,
            // so taking it again does not block.
            lock ( this ) { m_managers.Add( type, retVal ); }
            return retVal;
        }

        public IManager GetManager( Type managerType )
        {
            lock ( this )
            {
                // A manager is created at most once per manager type for this model. Later calls
                // return the cached instance.
                if ( m_managerTypeMap.ContainsKey(managerType) )
                    return m_managerTypeMap[managerType];

                InitContext ctx = new InitContext();
                ctx.Parameters = new object[] { this };

                // The model is the only init parameter. A created object that is not an IManager
                // is rejected before it is cached.
                IManager retVal = TypeAccessor.CreateInstanceEx( managerType, ctx) as IManager;
                if ( retVal == null )
                    throw new ArgumentOutOfRangeException("Manager Type", string.Format("Manager Type {0} does not implement IManager.", managerType.FullName ));
                m_managerTypeMap.Add( managerType, retVal );
                return retVal;
            }
        }

        private void SetCurrent()
        {
            DomainModel original = (DomainModel)DomainModelCallContext.Current.GetData(CONTEXT_KEY);
            // Models can nest: the model being replaced is kept so that Dispose can restore it.
            if ( original != null )
            {
                if ( DomainModelTrace.TraceSwitch.TraceInfo )
                    DomainModelTrace.WriteLine( "Storing Original CurrentDomainModel, ID={0}", original.ID.ToString() );
                m_originalContextModel = original;
            }
            if ( DomainModelTrace.TraceSwitch.TraceInfo )
                DomainModelTrace.WriteLine( "Setting Current Domain Model to {0}, ID={1}", this.GetType().Name, this.ID );
            DomainModelCallContext.Current.SetData(CONTEXT_KEY, this );
        }

        private void RestoreOriginal()
        {
            // With no earlier model, the slot is cleared so it does not keep pointing at this
            // model.
            if ( m_originalContextModel != null )
            {
                if ( DomainModelTrace.TraceSwitch.TraceInfo )
                    DomainModelTrace.WriteLine( "Restoring Original CurrentDomainModel, ID={0}", m_originalContextModel.ID.ToString() );
                DomainModelCallContext.Current.SetData(CONTEXT_KEY, m_originalContextModel );
            }
            else
                DomainModelCallContext.Current.SetData(CONTEXT_KEY, null );
        }

        public void Dispose()
        {
            if ( DomainModelTrace.TraceSwitch.TraceInfo )
                DomainModelTrace.WriteLine( "Disposing DomainModel Instance (Type = {0}), ID={1}", this.GetType().Name, this.ID);
            this.RestoreOriginal();
            // The empty using block only disposes each manager once, including one asked for
            // by manager type alone.
            foreach ( IManager m in m_managerTypeMap.Values )
                using (m)
                {
                }
            // m_managers only holds references that also appear in m_managerTypeMap, so clearing
            // it is enough.
            m_managers.Clear();
            m_managerTypeMap.Clear();
        }

        public Key ID
        {
            [DebuggerStepThrough]
            get { return m_id; }
        }
    }
}
