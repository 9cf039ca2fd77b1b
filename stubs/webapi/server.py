#!/usr/bin/env python3
"""Stands in for the product-data Web API that 003_ToolServiceInterface reaches through
ZallenixPdClient (003_ToolServiceInterface/src/WebApi/). Plain REST with JSON on 127.0.0.1:

  GET  /api/materialgroups?userName=U                    the groups (401: user refused)
  GET  /api/materialdatasets?userName=U&groupId=G        materials of group G, 0 = all (404: unknown group)
  GET  /api/datafielddefinitions?userName=U&groupId=G    field definitions of G (404: none)
  GET  /api/defaultdatavalues?userName=U&matNo=M         default values of material M (404: none)
  POST /api/assigneddata                                 stores one revision (500: unknown matNo,
                                                         400: serial number invalid), 201

  python3 server.py PORT [--data FILE] [--assigned FILE]

The data is FILE (default data.json beside this script), read for every request, so a test may
use a copy and change it while the server runs. A user in its "refusedUsers" is answered 401
everywhere; everyone else sees all groups. A serial number is valid when it matches its
"serialNoPattern". Revisions are appended to the --assigned file (default assigned.json beside
the data file), a JSON list. PORT 0 takes a free port; "listening <port>" is printed when it
serves.
"""
import argparse
import json
import os
import re
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

LOCK = threading.Lock()
GROUP_KEYS = ("id", "groupName", "communicationProtocol", "requiredTeldeviaLicense",
              "overviewTableFieldList", "ignoreVerificationFieldList", "setDefaultOnlyIfEmptyFieldList",
              "ldrcResetFieldList", "specialFunctionFieldList", "overallCounterResetFieldList")


class ApiError(Exception):
    def __init__(self, status, message):
        super().__init__(message)
        self.status = status


def find_group(data, group_id):
    for group in data["materialGroups"]:
        if group["id"] == group_id:
            return group
    raise ApiError(404, "unknown group %d" % group_id)


def find_dataset(data, mat_no):
    for group in data["materialGroups"]:
        for dataset in group.get("datasets", []):
            if dataset["matNo"] == mat_no:
                return dataset
    return None


def get(data, path, query):
    if path == "/api/materialgroups":
        return [{k: g.get(k) for k in GROUP_KEYS} for g in data["materialGroups"]]
    if path == "/api/materialdatasets":
        group_id = int(query["groupId"])
        groups = data["materialGroups"] if group_id == 0 else [find_group(data, group_id)]
        return [{"matNo": d["matNo"]} for g in groups for d in g.get("datasets", [])]
    if path == "/api/datafielddefinitions":
        definitions = find_group(data, int(query["groupId"])).get("fieldDefinitions", [])
        if not definitions:
            raise ApiError(404, "no field definitions")
        return definitions
    if path == "/api/defaultdatavalues":
        dataset = find_dataset(data, query["matNo"])
        if dataset is None or not dataset.get("defaultValues"):
            raise ApiError(404, "no default values")
        return dataset["defaultValues"]
    raise ApiError(404, "no such route")


def post_assigned(data, revision, assigned_path):
    if find_dataset(data, revision.get("matNo")) is None:
        raise ApiError(500, "unknown matNo %r" % revision.get("matNo"))
    if not re.fullmatch(data["serialNoPattern"], revision.get("serialNo") or ""):
        raise ApiError(400, "invalid serialNo %r" % revision.get("serialNo"))
    revisions = []
    if os.path.exists(assigned_path):
        with open(assigned_path) as f:
            revisions = json.load(f)
    revision["id"] = len(revisions) + 1
    revisions.append(revision)
    with open(assigned_path + ".tmp", "w") as f:
        json.dump(revisions, f, indent=1)
    os.replace(assigned_path + ".tmp", assigned_path)
    return {"id": revision["id"]}


class Handler(BaseHTTPRequestHandler):
    # Keep-alive with Content-Length on every answer, as the client (Mono's HttpClient) expects
    protocol_version = "HTTP/1.1"

    def answer(self, status, body):
        text = json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(text)))
        self.end_headers()
        self.wfile.write(text)

    def handle_request(self, post):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        try:
            with LOCK:
                with open(self.server.args.data) as f:
                    data = json.load(f)
                if post:
                    if url.path != "/api/assigneddata":
                        raise ApiError(404, "no such route")
                    try:
                        revision = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
                    except ValueError:
                        raise ApiError(400, "body is not JSON")
                    user = revision.get("userName")
                else:
                    user = query.get("userName")
                if user in data["refusedUsers"]:
                    raise ApiError(401, "user %r refused" % user)
                if post:
                    self.answer(201, post_assigned(data, revision, self.server.args.assigned))
                else:
                    self.answer(200, get(data, url.path, query))
        except ApiError as e:
            self.answer(e.status, {"message": str(e)})
        except (KeyError, ValueError) as e:
            self.answer(400, {"message": "bad request: %s" % e})

    def do_GET(self):
        self.handle_request(False)

    def do_POST(self):
        self.handle_request(True)


def main():
    p = argparse.ArgumentParser()
    p.add_argument("port", type=int)
    p.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "data.json"))
    p.add_argument("--assigned")
    args = p.parse_args()
    if args.assigned is None:
        args.assigned = os.path.join(os.path.dirname(os.path.abspath(args.data)), "assigned.json")
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.args = args
    print("listening", server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    sys.exit(main())
