using System.Linq;
using NordaVio.Mobile.ViewModels;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    [Collection("App")]
    public class SearchTests
    {
        private readonly AppFixture app;

        public SearchTests(AppFixture app)
        {
            this.app = app;
        }

        static SearchViewModel OpenSearch()
        {
            var home = AppFixture.Home();
            AppFixture.Run(() => home.SearchClickedCommand.Execute(null));
            return Assert.IsType<SearchViewModel>(AppFixture.TopPage.BindingContext);
        }

        [Fact]
        public void APlaceBringsHomeToItsTrails()
        {
            var search = OpenSearch();

            AppFixture.Run(() => search.SearchCommand.Execute("wolfe"));
            var place = Assert.Single(search.Items);
            // Tapping the place is expected to return to the home page, now listing the trails
            // around that place.
            AppFixture.Run(() => search.SearchItemTappedCommand.Execute(place));

            var home = Assert.IsType<HomeViewModel>(AppFixture.TopPage.BindingContext);
            Assert.Equal(new[] { "Alum Creek Trail" }, home.Trails.Select(t => t.name));
        }

        [Fact]
        public void ThreeCharactersOrFewerDoNotSearch()
        {
            var search = OpenSearch();
            AppFixture.Run(() => search.SearchCommand.Execute("holden"));

            // "par" has only three characters, so it must not replace the Holden Arboretum results
            // from the previous search.
            AppFixture.Run(() => search.SearchCommand.Execute("par"));

            // The result text is split on commas, and only its first part, the place name, is
            // compared.
            Assert.Equal("Holden Arboretum", Assert.Single(search.Items).text.Split(',')[0]);
        }
    }
}
