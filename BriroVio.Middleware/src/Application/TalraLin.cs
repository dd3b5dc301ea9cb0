/*
 * Ties one application instance to a managed endpoint and a router service, and shuts them down
 * together. The constructor takes a process-wide id, creates the endpoint through RalmeLio with
 * that id, then builds a TCP or UDP router service around this instance. Run or StartThread drive
 * the endpoint. PostDiesToThreads stops the router, marks the instance terminated, passes the id
 * to RalmeLio's InterruptWaitingThreads and PostDiesToThreads, and terminates the registered
 * monitor services. WaitForThreadsToExit is a separate call to RalmeLio with the same id, so a
 * caller can post the shutdown first and wait on the threads afterwards.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Service;
using BriroVio.Middleware.SystemMonitor;
using BriroVio.Middleware.System;
using System;
using System.Collections.Generic;
using System.Threading;

namespace BriroVio.Middleware.Application
{
    public class TalraLin
    {
        private ManagedEndPoint managedEndPoint;
        private IService routerService;
        private readonly IList<MonitorService> monitorServices = new List<MonitorService>();
        private readonly Settings settings;
        private int applicationId;
        /// <summary>
        /// Shared by all instances. Interlocked.Increment keeps ids distinct even when instances
        /// are built on different threads, and the first instance gets 1.
        /// </summary>
        private static int idGenerator;
        private bool isTerminated;
        private BriroVio.Middleware.System.IHeapMessageFactory heapMessageFactory;

        public BriroVio.Middleware.System.ManagedEndPoint ManagedEndPoint { get { return managedEndPoint; } }
        public IService RouterService { get { return routerService; } }
        public IList<MonitorService> MonitorServices { get { return monitorServices; } }
        public Settings Settings { get { return settings; } }
        public int ApplicationId { get { return applicationId; } }

        public TalraLin(Settings settings, RouterServiceType routerServiceType)
        {
            applicationId = Interlocked.Increment(ref idGenerator);
            
            this.settings = settings;
            managedEndPoint = RalmeLio.Instance.CreateManagedEndPoint(null, false, ApplicationId);

            // Any value other than TCP selects the UDP router service. The router service is
            // created last, so settings and managedEndPoint are already assigned when this
            // instance is passed in.
            if (routerServiceType == RouterServiceType.TCP)
            {
                routerService = new BriroVio.Middleware.Service.RouterService(this);
            }
            else
            {
                routerService = new BriroVio.Middleware.Service.UDPRouterService(this);
            }
        }

        public TalraLin(Settings settings) : this(settings, RouterServiceType.TCP)
        {     
        }

        public void Run()
        {
            managedEndPoint.Run();
        }

        public void StartThread()
        {
            managedEndPoint.StartThread();
        }

        public bool IsTerminated { get { return isTerminated; } }

        public virtual void PostDiesToThreads()
        {
            // A second call throws MiddlewareException with StatusCodeFailure, because
            // isTerminated stays true after the first call.
            if (isTerminated)
                throw new MiddlewareException(StatusCode.StatusCodeFailure);

            routerService.Terminate();

            isTerminated = true;

            RalmeLio.Instance.InterruptWaitingThreads(StatusCode.StatusCodeInterrupted, ApplicationId);
            RalmeLio.Instance.PostDiesToThreads(ApplicationId);

            // Monitor services are terminated only after the RalmeLio calls. They are then
            // removed, so the list is empty afterwards.
            foreach (MonitorService monitorService in monitorServices)
                monitorService.Terminate();

            monitorServices.Clear();
        }

        public virtual void WaitForThreadsToExit()
        {
            RalmeLio.Instance.WaitForThreadsToExit(ApplicationId);
        }

        public BriroVio.Middleware.System.IHeapMessageFactory HeapMessageFactory
        {
            get { return heapMessageFactory; }
            set { heapMessageFactory = value; }
        }
    }
}
