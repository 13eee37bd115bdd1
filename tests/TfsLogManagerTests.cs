/*
 * Checks the log manager against its log4net repository: a shared instance that fails without a
 * config file, leveled messages named after the source's type, exceptions carried on events, and
 * the text form of an exception chain. Capture adds a memory appender to that repository's root
 * logger and can change the root level while the action runs. It then restores both the level and
 * the appender. The configuration test loads a separate copy of the runtime assembly, so that
 * copy's static state starts empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace TfsPlugIn.Runtime.Tests
{
    /// <summary>
    /// The tests of one class run one after another, so those that change the shared log4net
    /// repository never overlap; each puts back what it changes.
    /// </summary>
    public class TfsLogManagerTests
    {
        /// <summary>
        /// An instance of this empty class serves as the log source, so the logger name can be
        /// compared with its full name.
        /// </summary>
        private class Source
        {
        }

        /// <summary>
        /// Looks up each requested assembly by simple name in the given folder only. Returning null
        /// hands the request back to the default context. Being collectible lets the test unload
        /// it.
        /// </summary>
        private class PluginLoadContext : AssemblyLoadContext
        {
            private readonly string _folder;

            public PluginLoadContext(string folder) : base(isCollectible: true)
            {
                _folder = folder;
            }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(_folder, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        private static LoggingEvent[] Capture(Action log, Level rootLevel = null)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(TfsLogManager).Assembly);
            var memory = new MemoryAppender();
            // The level is read before anything changes, so the finally block can restore it even
            // when rootLevel is null.
            var level = hierarchy.Root.Level;
            hierarchy.Root.AddAppender(memory);
            hierarchy.Root.Level = rootLevel ?? level;
            try
            {
                log();
                return memory.GetEvents();
            }
            finally
            {
                hierarchy.Root.Level = level;
                hierarchy.Root.RemoveAppender(memory);
            }
        }

        [Fact]
        public void InstanceIsConfiguredAndShared()
        {
            Assert.Same(TfsLogManager.Instance, TfsLogManager.Instance);
            Assert.True(LogManager.GetRepository(typeof(TfsLogManager).Assembly).Configured);
        }

        [Fact]
        public void InstanceRefusesWithoutConfigurationAndStartsOnceItIsThere()
        {
            // Only the runtime assembly and log4net are copied, so the loaded copy finds no
            // log4net.config beside it.
            var folder = Directory.CreateTempSubdirectory().FullName;
            var runtime = typeof(TfsLogManager).Assembly.Location;
            File.Copy(runtime, Path.Combine(folder, Path.GetFileName(runtime)));
            File.Copy(typeof(ILog).Assembly.Location, Path.Combine(folder, "log4net.dll"));
            var context = new PluginLoadContext(folder);
            try
            {
                // Loading by name through this context yields a second copy of the type whose
                // Instance has not yet been read.
                var instance = context.LoadFromAssemblyName(typeof(TfsLogManager).Assembly.GetName())
                    .GetType(typeof(TfsLogManager).FullName).GetProperty("Instance");

                // Reflection wraps the getter's exception in TargetInvocationException, so the
                // message is checked on InnerException.
                var error = Assert.Throws<TargetInvocationException>(() => instance.GetValue(null));
                Assert.Equal("Configuration file contain incorrect/no Log4Net configuration", error.InnerException.Message);

                // Once the config file sits next to the copy, reading the same property succeeds,
                // so a failed first read does not block a later one.
                File.Copy(Path.Combine(Path.GetDirectoryName(runtime), "log4net.config"), Path.Combine(folder, "log4net.config"));
                Assert.NotNull(instance.GetValue(null));
            }
            finally
            {
                context.Unload();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LeveledMessagesAreJoinedUnderTheSourceClassAndSkippedWhenOff()
        {
            var source = new Source();
            var info = Assert.Single(Capture(() => TfsLogManager.Instance.Info(source, "a", "b")));
            Assert.Equal(Level.Info, info.Level);
            Assert.Equal("ab", info.RenderedMessage);
            Assert.Equal(typeof(Source).FullName, info.LoggerName);

            // With the root raised to Warn, the Info and Debug calls produce no events.
            var events = Capture(() =>
            {
                TfsLogManager.Instance.Info(source, "info");
                TfsLogManager.Instance.Debug(source, "debug");
                TfsLogManager.Instance.Warn(source, "warn");
            }, Level.Warn);
            Assert.Equal(new[] { "warn" }, events.Select(e => e.RenderedMessage));
        }

        [Fact]
        public void MessagesCarryTheException()
        {
            var ex = new InvalidOperationException("broken");
            var error = Assert.Single(Capture(() => TfsLogManager.Instance.Error(new Source(), ex, "x")));
            Assert.Equal(Level.Error, error.Level);
            Assert.Equal("x", error.RenderedMessage);
            Assert.Same(ex, error.ExceptionObject);

            var info = Assert.Single(Capture(() => TfsLogManager.Instance.Info(typeof(TfsLogManagerTests), "static", ex)));
            Assert.Equal(typeof(TfsLogManagerTests).FullName, info.LoggerName);
            Assert.Same(ex, info.ExceptionObject);
        }

        [Fact]
        public void SerializeExceptionWritesTheChainOutermostFirst()
        {
            Exception outer = null, inner = null;
            try
            {
                try
                {
                    throw new InvalidOperationException("B");
                }
                catch (Exception b)
                {
                    inner = b;
                    throw new Exception("A", b);
                }
            }
            catch (Exception a)
            {
                outer = a;
            }

            // The expected text gives each exception's message and stack trace separated by a
            // newline, with a blank line between the outer and the inner exception.
            Assert.Equal(outer.Message + "\n" + outer.StackTrace + "\n\n" + inner.Message + "\n" + inner.StackTrace,
                TfsLogManager.Instance.SerializeException(outer));
            Assert.Equal(string.Empty, TfsLogManager.Instance.SerializeException(null));
        }
    }
}
