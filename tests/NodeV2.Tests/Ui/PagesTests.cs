using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NodeV2.Services;
using NodeV2.Tests.Jobs;
using NodeV2.ViewModels.Infrastructure;
using Xamarin.Forms;
using Xunit;

namespace NodeV2.Tests.Ui
{
    [Collection("App")]
    public class PagesTests
    {
        private readonly StartedApp _app;

        public PagesTests(StartedApp app)
        {
            _app = app;
        }

        /// <summary>
        /// The app is started as the launcher does; then every view its navigation registry maps is built the way
        /// navigation builds it, under the real App resources, so a missing resource, control or reference source
        /// fails here.
        /// </summary>
        [Fact]
        public void EveryRegisteredView_LoadsInTheStartedApp()
        {
            var failures = _app.OnUi(() =>
            {
                var resolver = ((App)Application.Current).Resolver;
                var registered = ViewModelNavigationService.Instance.ViewModelViewDictionary.Values.Where(t => t.Assembly == typeof(App).Assembly);
                var views = typeof(App).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(IViewFor).IsAssignableFrom(t));
                Assert.Equal(views.OrderBy(t => t.Name), registered.OrderBy(t => t.Name));

                var failed = new List<string>();
                foreach (var view in registered)
                {
                    try
                    {
                        Assert.IsAssignableFrom<Page>(resolver.Resolve(view));
                    }
                    catch (Exception e)
                    {
                        failed.Add(view.Name + ": " + e);
                    }
                }
                return failed;
            });

            Assert.Empty(failures);
        }
    }
}
