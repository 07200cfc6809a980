// Puts the stand-in servers into their starting state: the DocumentDB database and collection of
// server 0 in FenmeRa/KeyPointLists.json, and, unless "--empty" is given, the default state
// for the example: a Version row in partition Public, a Maintenance window that has ended, one
// disclosed News item, the NewsReadFlag table and two files in the blob container gamedata.
const http = require("http");
const crypto = require("crypto");
const path = require("path");
const fs = require("fs");

const server = JSON.parse(fs.readFileSync(path.join(__dirname, "..", "FenmeRa", "KeyPointLists.json"), "utf8")).Servers[0];
const account = server.StorageAccountName;
const key = Buffer.from(server.StorageKey, "base64");

function request(url, method, headers, body) {
  return new Promise((resolve, reject) => {
    const req = http.request(url, { method, headers: { ...headers, "Content-Length": body ? Buffer.byteLength(body) : 0 } }, (res) => {
      const chunks = [];
      res.on("data", (c) => chunks.push(c));
      res.on("end", () => {
        const text = Buffer.concat(chunks).toString("utf8");
        if (res.statusCode >= 300 && res.statusCode !== 409) reject(new Error(`${method} ${url}: ${res.statusCode} ${text}`));
        else resolve(text);
      });
    });
    req.on("error", reject);
    req.end(body);
  });
}

function sign(text) {
  return `SharedKey ${account}:` + crypto.createHmac("sha256", key).update(text, "utf8").digest("base64");
}

// Table service, SharedKey: verb, Content-MD5, Content-Type, Date, resource.
function insertEntity(table, entity) {
  const date = new Date().toUTCString();
  const type = "application/json";
  return request(server.TableEndPoint + table, "POST", {
    "x-ms-date": date, "x-ms-version": "2019-02-02", "Content-Type": type, Accept: "application/json;odata=nometadata",
    Authorization: sign(`POST\n\n${type}\n${date}\n/${account}/${table}`),
  }, JSON.stringify(entity));
}

// Blob service, SharedKey with the 2019-02-02 rules (an empty body signs an empty length).
function blobPut(resource, query, extraHeaders, body) {
  const date = new Date().toUTCString();
  const headers = { "x-ms-date": date, "x-ms-version": "2019-02-02", ...extraHeaders };
  const canonicalHeaders = Object.keys(headers).filter((h) => h.startsWith("x-ms-")).sort().map((h) => `${h}:${headers[h]}`).join("\n");
  const canonicalQuery = Object.keys(query).sort().map((q) => `\n${q}:${query[q]}`).join("");
  const length = body ? String(Buffer.byteLength(body)) : "";
  const text = `PUT\n\n\n${length}\n\n\n\n\n\n\n\n\n${canonicalHeaders}\n/${account}/${resource}${canonicalQuery}`;
  const search = Object.keys(query).map((q) => `${q}=${query[q]}`).join("&");
  return request(server.BlobEndPoint + resource + (search ? "?" + search : ""), "PUT", { ...headers, Authorization: sign(text) }, body);
}

async function seedDocumentDB() {
  const headers = { "Content-Type": "application/json" };
  await request(server.DDBEndPoint + "dbs", "POST", headers, JSON.stringify({ id: server.DDBDatabase }));
  await request(server.DDBEndPoint + `dbs/${server.DDBDatabase}/colls`, "POST", headers, JSON.stringify({ id: server.DDBCollection }));
}

async function seedDefaults() {
  const day = 24 * 60 * 60 * 1000;
  const now = Date.now();
  for (const table of ["Version", "Maintenance", "News", "NewsReadFlag"]) {
    await insertEntity("Tables", { TableName: table });
  }
  await insertEntity("Version", { PartitionKey: "Public", RowKey: "1", Versioning: "1.0.0", ReleaseDate: new Date(now - 30 * day).toISOString() });
  await insertEntity("Maintenance", { PartitionKey: "Maintenance", RowKey: "1", Id: "1", StartDate: new Date(now - 2 * day).toISOString(), EndDate: new Date(now - day).toISOString(), Message: "Scheduled maintenance (ended)" });
  await insertEntity("News", { PartitionKey: "News", RowKey: "1", Id: "news-1", ModifiedDate: new Date(now - day).toISOString(), ReleaseDate: new Date(now - day).toISOString(), Disclosure: true, Subject: "Welcome", Body: "The lanes are open." });
  await blobPut("gamedata", { restype: "container" }, {}, "");
  await blobPut("gamedata/stage1.json", {}, { "x-ms-blob-type": "BlockBlob" }, JSON.stringify({ stage: 1, pins: 10 }));
  await blobPut("gamedata/stage2.json", {}, { "x-ms-blob-type": "BlockBlob" }, JSON.stringify({ stage: 2, pins: 10 }));
}

(async () => {
  await seedDocumentDB();
  if (!process.argv.includes("--empty")) await seedDefaults();
})().catch((e) => {
  console.error(e.message);
  process.exit(1);
});
