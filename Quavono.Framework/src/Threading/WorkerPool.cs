/*
 * Runs queued callbacks and processes IO completions using one IOThread per processor, all sharing
 * a single completion port. QueueTask stores the callback and state in a pooled BasicTask and
 * posts only the task's index to the port. ProcessTask turns that index back into the task, runs
 * it and returns it to the pool.
 */
using System;
using Quavono.Framework.Threading;
using Quavono.Framework.IO.Iocp;
using Quavono.Framework.Collections;


namespace Quavono.Framework.Threading
{
    public class WorkerPool
    {
        static IOThread[] FIOThreads;
        static CompletionPort FCompletionPort;
        static volatile ObjectPool<BasicTask> FTasks;

        static WorkerPool()
        {
            FCompletionPort = new CompletionPort();

            Console.WriteLine("Init WorkerPool " + Environment.ProcessorCount);

            FTasks = new ObjectPool<BasicTask>(100, CreateBasicTask);

            FIOThreads = new IOThread[Environment.ProcessorCount];
            for (int i = 0; i < FIOThreads.Length; i++)
            {
                FIOThreads[i] = new IOThread("iot_" + i);
            }            
            // wakes each IO thread from the port's wait, so that it sees the unload and ends
            AppDomain.CurrentDomain.DomainUnload += delegate { for (int i = 0; i < FIOThreads.Length; i++) QueueTask(delegate { }); };
        }

        static BasicTask CreateBasicTask(int index)
        {
            return new BasicTask(index);
        }


        internal static void ProcessIO(IOThread thread)
        {
            FCompletionPort.TryProcess(-1);
        }

        internal static void ProcessTask(IntPtr taskNo)
        {
            // taskNo is the pool index that QueueTask posted, so the lookup finds the same
            // BasicTask that holds the callback.
            BasicTask task = FTasks.GetObject(taskNo.ToInt32());
            System.Threading.Thread.BeginCriticalRegion();
            try
            {
                task.Execute();
            }
            finally
            {
                System.Threading.Thread.EndCriticalRegion();
                // Freeing in finally returns the slot to the pool even when the callback throws.
                FTasks.Free(task);
            }
        }


        static void QueueTask(int taskNo)
        {
            try
            {
                // Exceptions from posting are written to the console rather than passed to the
                // caller.
                FCompletionPort.QueueTask(new IntPtr(taskNo));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        static int GetBasicTask(WorkCallback callback, Object state)
        {
            BasicTask task = FTasks.AllocateObject();
            task.Set(callback, state);
            return task.Index;
        }


        public static void QueueTask(WorkCallback callback, Object state)
        {
            QueueTask(GetBasicTask(callback, state));
        }


        public static void QueueTask(WorkCallback callback)
        {
            QueueTask(GetBasicTask(callback, null));
        }

        /// <summary>
        /// IocpSocket fetches this one port to register its handles.
        /// </summary>
        public static CompletionPort GetCompletionPort()
        {
            return FCompletionPort;
        }
    }
}
