#!/usr/bin/env python3
"""Stand-in for the People HR API: not the real service, a small HTTPS server for this machine.

It answers what People.Api.PeopleApi sends: POST /Query and POST /Employee with a JSON body
holding APIKey, Action and the action's arguments. Its data is a JSON file, read anew on
each request:
  {"ApiKeys": [...], "Queries": {"query name": [rows]}, "Employees": [records]}
"""
import argparse
import json
import ssl
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

STATUS_INVALID_KEY = 1
STATUS_INVALID_ACTION = 3
STATUS_NO_RECORD = 10


def answer(result=None, status=0, message="The request processed successfully."):
    return {"isError": status != 0, "Status": status, "Message": message, "Result": result}


def employee_id(record):
    return str(record.get("EmployeeId", {}).get("DisplayValue", ""))


def is_leaver(record):
    return bool(record.get("LeavingDate"))


def query_result(data, call):
    name = call.get("QueryName", "")
    if name not in data.get("Queries", {}):
        return answer(status=STATUS_NO_RECORD, message="No records found for query '%s'." % name)
    return answer(data["Queries"][name])


def all_employees(data, call):
    leavers = str(call.get("IncludeLeavers", "false")).lower() == "true"
    return answer([e for e in data.get("Employees", []) if leavers or not is_leaver(e)])


def employee_by_id(data, call):
    wanted = str(call.get("EmployeeId", ""))
    for record in data.get("Employees", []):
        if employee_id(record) == wanted:
            return answer(record)
    return answer(status=STATUS_NO_RECORD, message="No employee found with id '%s'." % wanted)


ACTIONS = {
    "/Query": {"GetQueryResultByQueryName": query_result},
    "/Employee": {"GetAllEmployeeDetail": all_employees, "GetEmployeeDetailById": employee_by_id},
}


class Handler(BaseHTTPRequestHandler):
    data_file = None

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        with open(self.data_file, encoding="utf-8") as f:
            data = json.load(f)
        try:
            call = json.loads(body or b"{}")
        except ValueError:
            call = {}
        if call.get("APIKey") not in data.get("ApiKeys", []):
            reply = answer(status=STATUS_INVALID_KEY, message="Invalid API key.")
        else:
            action = ACTIONS.get(self.path, {}).get(call.get("Action"))
            if action is None:
                reply = answer(status=STATUS_INVALID_ACTION,
                               message="Unknown action '%s' for %s." % (call.get("Action"), self.path))
            else:
                reply = action(data, call)
        payload = json.dumps(reply).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def log_message(self, fmt, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description="People HR API stand-in")
    parser.add_argument("data")
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--cert", required=True)
    parser.add_argument("--key", required=True)
    args = parser.parse_args()
    Handler.data_file = args.data
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(args.cert, args.key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
