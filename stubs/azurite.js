// Stand-in for Azure Table and Blob storage: starts the npm package azurite with one change.
// The project signs x-ms-version 2014-02-14 and, as the rule before 2015-02-21 says, signs a
// Content-Length of "0" as "0"; azurite signs it as empty for every version. This keeps "0"
// for requests whose x-ms-version is before 2015-02-21, then runs azurite with the given arguments.
const BlobSharedKeyAuthenticator = require("azurite/dist/src/blob/authentication/BlobSharedKeyAuthenticator").default;

const original = BlobSharedKeyAuthenticator.prototype.getHeaderValueToSign;
BlobSharedKeyAuthenticator.prototype.getHeaderValueToSign = function (request, headerName) {
  const value = request.getHeader(headerName);
  const version = request.getHeader("x-ms-version") || "";
  if (headerName.toLowerCase() === "content-length" && value === "0" && version < "2015-02-21") {
    return "0";
  }
  return original.call(this, request, headerName);
};

require("azurite/dist/src/azurite.js");
