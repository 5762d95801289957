/*
 * Checks pure helpers of the API library: parsing and ordering of AppVersion, and the query
 * parameters built from a ListFilter. It also covers reading a Drop from response headers, the
 * signed Authorization header, URL encoding, and how ErrorL10nDictionary picks a message for a
 * failed operation.
 */
using System.Net;
using Talverio.Api;
using Talverio.Api.Utils;
using Xunit;

namespace Talverio.Tests
{
    public class RuleTests
    {
        [Fact]
        public void AppVersionParsesAndCompares()
        {
            // Two or three numeric parts are accepted; a single part or a non-numeric part gives
            // null.
            Assert.Equal(new AppVersion(1, 2, 3), AppVersion.FromString("1.2.3"));
            // A two-part version keeps its two parts when printed.
            Assert.Equal("1.2", AppVersion.FromString("1.2").ToString());
            Assert.Null(AppVersion.FromString("1"));
            Assert.Null(AppVersion.FromString("1.x"));

            Assert.True(AppVersion.FromString("1.3.0") > AppVersion.FromString("1.2.9"));
            Assert.False(AppVersion.FromString("1.2.9") > AppVersion.FromString("1.3.0"));
            // Parts are compared from the first onward, so 2.0 beats 1.9.9 despite having fewer
            // parts.
            Assert.True(AppVersion.FromString("2.0") > AppVersion.FromString("1.9.9"));
            Assert.True(AppVersion.FromString("1.2.4") > AppVersion.FromString("1.2.3"));
            Assert.True(AppVersion.FromString("1.2.3") < AppVersion.FromString("1.2.4"));
            Assert.False(AppVersion.FromString("1.2.3") > AppVersion.FromString("1.2.3"));
            // Comparing with null gives false instead of throwing.
            Assert.False(AppVersion.FromString("1.2.3") > null);
        }

        [Fact]
        public void QueryParamsLeaveOutDefaults()
        {
            // Amount 20 and type Image appear, with the type in lowercase; the default offset 0 is
            // left out.
            var query = QueryParamsSerializer.SerializeListFilter(new ListFilter(20, 0, ListFilter.FilterType.Image));
            Assert.Equal("20", query["amount"]);
            Assert.Null(query["offset"]);
            Assert.Equal("image", query["type"]);

            // An amount of 0 with every other value at its default produces no parameters at all.
            Assert.Empty(QueryParamsSerializer.SerializeListFilter(new ListFilter(0)));
            // A nonzero offset is included.
            Assert.Equal("5", QueryParamsSerializer.SerializeListFilter(new ListFilter(10, 5))["offset"]);
        }

        /// <summary>
        /// Builds a complete, valid header set; each negative case below removes or breaks exactly
        /// one header.
        /// </summary>
        private static WebHeaderCollection DropHeaders()
        {
            var headers = new WebHeaderCollection();
            headers["x-talverio-code"] = "abc";
            headers["x-talverio-createdat"] = "1700000000000";
            headers["x-talverio-type"] = "image";
            // The title travels Base64-encoded and is decoded by the deserializer.
            headers["x-talverio-title"] = TextUtils.Base64Encode("holiday.png");
            headers["x-talverio-size"] = "1024";
            headers["x-talverio-shortlink"] = "http://drop/abc";
            headers["x-talverio-privacy"] = "private";
            headers["x-talverio-obscurecode"] = "xyz";
            headers["x-talverio-password"] = "pw";
            return headers;
        }

        [Fact]
        public void HeadersDeserializerReadsADropAndRejectsBadHeaders()
        {
            Drop drop = HeadersDeserializer.DeserializeDrop(DropHeaders());
            Assert.Equal(DropType.Image, drop.Type);
            Assert.Equal("holiday.png", drop.Title);
            // The createdat header is parsed into FileCreatedAt.
            Assert.Equal(1700000000000UL, drop.FileCreatedAt);
            // With a password set, AccessibleUrl appends "/" and the password to the short link.
            Assert.Equal("http://drop/abc/pw", drop.AccessibleUrl());

            var missing = DropHeaders();
            missing.Remove("x-talverio-shortlink");
            // A missing required header is reported as CorruptDataException.
            Assert.Throws<CorruptDataException>(() => HeadersDeserializer.DeserializeDrop(missing));

            var badNumber = DropHeaders();
            badNumber["x-talverio-size"] = "big";
            // A value that does not parse as a number is also reported as CorruptDataException.
            Assert.Throws<CorruptDataException>(() => HeadersDeserializer.DeserializeDrop(badNumber));

            var unknownEnum = DropHeaders();
            unknownEnum["x-talverio-privacy"] = "secret";
            // A value outside the known enum names is rejected in the same way.
            Assert.Throws<CorruptDataException>(() => HeadersDeserializer.DeserializeDrop(unknownEnum));
        }

        [Fact]
        public void AuthorizationHeaderMatchesAnIndependentHmac()
        {
            // Expected values computed with sha1sum, openssl dgst -sha1 -hmac and base64.
            Assert.Equal("5bc321d213e91c51bdc9f308e3206873acf1293f", AuthUtils.Sha1Hash("password"));
            string header = AuthUtils.CreateAuthorizationHeader(new AppCredentials("pub", "priv"),
                new UserCredentials("me@example.com", AuthUtils.Sha1Hash("password")),
                "GET /account.json HTTP/1.1", "1700000000000", null);
            // The expected string is precomputed, so any change to what is signed or how it is
            // encoded breaks this test.
            Assert.Equal("talverio cHViOm1lQGV4YW1wbGUuY29t:uARWsw6Q+ySvQyXJyeODgo2UC4w=", header);
        }

        [Fact]
        public void UrlEncodeEscapesReservedMarks()
        {
            // Spaces and parentheses are percent-encoded and the tilde is kept.
            Assert.Equal("a%20b%28c%29~", TextUtils.UrlEncode("a b(c)~"));
            // Hex digits are uppercase, and é becomes its two UTF-8 bytes.
            Assert.Equal("%21%2A%27%24%2F%C3%A9", TextUtils.UrlEncode("!*'$/é"));
            // Null gives an empty string rather than throwing.
            Assert.Equal("", TextUtils.UrlEncode(null));
        }

        /// <summary>
        /// Sets ErrorCode and ErrorDetails directly, so the dictionary can be tested without any
        /// request.
        /// </summary>
        private class FailedOperation : AbstractServerOperation<object>
        {
            public FailedOperation(string code, string details) : base("failed")
            {
                ErrorCode = code;
                ErrorDetails = details;
            }

            protected override object ParseResponse(WebHeaderCollection headers, byte[] data)
            {
                return null;
            }
        }

        [Fact]
        public void ErrorDictionaryFallsBackToTheServersDetails()
        {
            var dictionary = new ErrorL10nDictionary();
            dictionary.RegisterMessageForErrorCode("Wrong email or password.", ErrorL10nDictionary.AuthenticationSignatureMismatch);

            // The literal code resolves to the message registered under the
            // AuthenticationSignatureMismatch constant.
            Assert.Equal("Wrong email or password.", dictionary.GetLocalizedErrorDescription(new FailedOperation("Authentication.SignatureMismatch", "details")));
            // An unregistered code falls back to the server's details.
            Assert.Equal("details", dictionary.GetLocalizedErrorDescription(new FailedOperation("Unknown.Code", "details")));
            // A null code, as after a failed connection, also falls back to the details.
            Assert.Equal("no response", dictionary.GetLocalizedErrorDescription(new FailedOperation(null, "no response")));
        }
    }
}
