// Stand-in for the game's API server (LoginInfo, UserInfo, UserMoney, Policy, UserLast, Date).
// No package does this, so it is a plain server of our own on 127.0.0.1: it checks the
// signature made with the hash key of server 0 in FenmeRa/KeyPointLists.json, keeps what it
// is sent in memory and answers from it.
// Usage: node api-server.js PORT
const http = require("http");
const crypto = require("crypto");
const path = require("path");
const fs = require("fs");

const settings = JSON.parse(fs.readFileSync(path.join(__dirname, "..", "FenmeRa", "KeyPointLists.json"), "utf8"));
const hashKey = settings.Servers[0].ApiHashKey;
const port = parseInt(process.argv[2] || "10080", 10);

const logins = new Map(); // loginId -> {LoginId, LastId, CommonId, ContactId}
const users = new Map(); // commonId -> {Id, NickName, Money, Encrypted, Policy, LastLogin}

function send(res, status, body) {
  res.writeHead(status, { "Content-Type": "application/json" });
  res.end(body === undefined ? "" : JSON.stringify(body));
}

function signatureOk(req) {
  const userId = req.headers["x-taldevia-userid"];
  let text = `${req.method}\n${req.url}\n${req.headers["date"] || ""}`;
  if (userId !== undefined) text += `\nx-taldevia-userid:${userId}`;
  const expected = "SharedKey " + crypto.createHmac("sha256", Buffer.from(hashKey, "utf8")).update(text, "utf8").digest("base64");
  return req.headers["authorization"] === expected;
}

function handle(req, res, body) {
  if (!signatureOk(req)) return send(res, 403, { Message: "signature mismatch" });
  const match = /^\/api\/([^/]+)\/([^/?]*)$/.exec(req.url);
  if (!match) return send(res, 404);
  const resource = match[1];
  const id = decodeURIComponent(match[2]);
  const route = `${req.method} ${resource}`;
  const user = users.get(id);
  const userId = req.headers["x-taldevia-userid"];

  switch (route) {
    case "GET Date":
      return send(res, 200, new Date().toISOString());
    case "GET LoginInfo":
      return logins.has(id) ? send(res, 200, logins.get(id)) : send(res, 404);
    case "POST LoginInfo": {
      if (logins.has(id)) return send(res, 409);
      const record = { LoginId: id, LastId: crypto.randomUUID(), CommonId: crypto.randomUUID(), ContactId: crypto.randomUUID() };
      logins.set(id, record);
      return send(res, 201, record);
    }
    case "GET UserInfo":
      return user && user.Id === userId ? send(res, 200, user) : send(res, 404);
    case "POST UserInfo": {
      if (user) return send(res, 409);
      const record = { ...body, LastLogin: new Date().toISOString() };
      users.set(id, record);
      return send(res, 201, record);
    }
    case "PUT UserMoney":
      if (!user || user.Id !== body.Id) return send(res, 404);
      user.Money = body.Money;
      return send(res, 200, body);
    case "PUT Policy":
      if (!user || user.Id !== body.Id) return send(res, 404);
      user.Policy = body.Policy;
      return send(res, 200, body);
    case "GET UserLast": {
      if (!user || user.Id !== userId) return send(res, 404);
      const previous = user.LastLogin;
      const now = new Date().toISOString();
      user.LastLogin = now;
      return send(res, 200, { Id: user.Id, LastLogin: previous, LoginDateup: previous.slice(0, 10) !== now.slice(0, 10) });
    }
    default:
      return send(res, 404);
  }
}

http.createServer((req, res) => {
  const chunks = [];
  req.on("data", (chunk) => chunks.push(chunk));
  req.on("end", () => {
    let body = {};
    try {
      if (chunks.length) body = JSON.parse(Buffer.concat(chunks).toString("utf8"));
    } catch (e) {
      return send(res, 400);
    }
    handle(req, res, body);
  });
}).listen(port, "127.0.0.1", () => console.log(`API stand-in listening on 127.0.0.1:${port}`));
