// Stands in for Android itself, for the app head: finds the activity marked MainLauncher in the app's
// assembly, creates it and takes it through OnCreate, OnStart and OnResume on the main thread, runs
// the main thread's queue until Ctrl+C or SIGTERM, then pauses and stops the activity (the app's
// sleep) and runs the queue a few seconds more while the app goes to sleep.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Android.App;
using Android.OS;

namespace AndroidHost
{
    public static class Program
    {
        private const long SleepGraceMillis = 3000;

        public static void Main()
        {
            Looper.PrepareMainLooper();

            var launcherType = Assembly.Load("LanraVel.Client.Droid").GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(launcherType);
            var instrumentation = new Instrumentation();
            var mainThread = new Handler(Looper.MainLooper);

            Console.WriteLine($"[host] starting {launcherType.FullName}");
            mainThread.Post(() =>
            {
                instrumentation.CallActivityOnCreate(activity, null);
                instrumentation.CallActivityOnStart(activity);
                instrumentation.CallActivityOnResume(activity);
            });

            var stopping = false;
            void Stop(PosixSignalContext context)
            {
                context.Cancel = true;
                if (stopping)
                {
                    return;
                }

                stopping = true;
                mainThread.Post(() =>
                {
                    Console.WriteLine("[host] stopping");
                    instrumentation.CallActivityOnPause(activity);
                    instrumentation.CallActivityOnStop(activity);
                    // The app's sleep saves its forms and closes its store asynchronously: it gets
                    // a few seconds of main thread before the process ends.
                    mainThread.PostDelayed(Looper.MainLooper.Quit, SleepGraceMillis);
                });
            }

            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop))
            {
                Looper.Loop();
            }
        }
    }
}
