using NUnit.Framework;
using WelvoVia.Centaur.ClientAuthentication;
using WelvoVia.Centaur.ModuleRequests;
using WelvoVia.Centaur.RequestDistributor;

namespace WelvoVia.Tests.Centaur
{
    [TestFixture]
    public class AuthenticationTests
    {
        [Test, Timeout(10000)]
        public void RequestsNeedALoginWithTheConfiguredUser()
        {
            var settings = new UserAuthenticationSettings { EnableRightsManagement = true };
            var rights = new ClientRightsProvider(settings);
            var authentication = new UserAuthentication(settings);
            authentication.UserLoggedIn += (s, e) => rights.LoggedIn(e.ClientID, e.Username);
            var distributor = new RequestDistributor(rights);
            distributor.RegisterRequestProcessor(authentication);
            distributor.RegisterRequestProcessor(new AnswersTextRequests());

            ClientRequestBase text = new TextRequest(EventType.StatusReportResponse, "hello") { RequesterID = 5 };
            var refused = Assert.Throws<InvalidRequestException>(() => distributor.HandleClientRequest(ref text));
            Assert.AreEqual(RequestErrorType.UserNotLoggedIn, refused.ErrorType);
            Assert.AreEqual(EventType.StatusReportError, text.ResponseEvent);

            ClientRequestBase wrong = new AuthenticationRequest { RequesterID = 5, Login = new LoginData { Username = "user", Password = "1234" } };
            var failed = Assert.Throws<InvalidRequestException>(() => distributor.HandleClientRequest(ref wrong));
            Assert.AreEqual(RequestErrorType.LoginNotAuthenticated, failed.ErrorType);
            Assert.AreEqual(EventType.AuthenticationError, wrong.ResponseEvent);

            UserLoggedInEventArgs loggedIn = null;
            authentication.UserLoggedIn += (s, e) => loggedIn = e;
            ClientRequestBase login = new AuthenticationRequest { RequesterID = 5, Login = new LoginData { Username = "user", Password = "7777" } };
            distributor.HandleClientRequest(ref login);
            Assert.IsTrue(((AuthenticationRequest)login).IsAuthenticated);
            Assert.AreEqual(EventType.AuthenticationSuccess, login.ResponseEvent);
            Assert.AreEqual(5u, loggedIn.ClientID);

            text = new TextRequest(EventType.StatusReportResponse, "hello") { RequesterID = 5 };
            distributor.HandleClientRequest(ref text);
            Assert.AreEqual(EventType.StatusReportResponse, text.ResponseEvent);
        }

        /// <summary>A module that answers text requests, so an allowed request has a taker.</summary>
        private class AnswersTextRequests : WelvoVia.Centaur.IUIRequestHandler
        {
            public bool CanHandle(ClientRequestBase request) { return request is TextRequest; }
            public void HandleClientRequest(ref ClientRequestBase request) { }
        }
    }
}
