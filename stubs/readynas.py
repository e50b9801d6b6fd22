#!/usr/bin/env python3
"""Stand-in for a NETGEAR ReadyNAS on this machine (the device is not rebuilt): answers SSDP M-SEARCH on
127.0.0.1:1900/udp with its LOCATION and serves its UPnP device description over HTTP on 127.0.0.1:8200."""
import socket
import threading
from http.server import BaseHTTPRequestHandler, HTTPServer

HOST = "127.0.0.1"
DEVICE_TYPE = "urn:schemas-upnp-org:device:networkstoragedevice:1"
UDN = "uuid:5265616479-4e41-5300-0000-0022f0a1b2c3"
DESCRIPTION = f"""<?xml version="1.0"?>
<root xmlns="urn:schemas-upnp-org:device-1-0">
  <specVersion><major>1</major><minor>0</minor></specVersion>
  <device>
    <deviceType>{DEVICE_TYPE}</deviceType>
    <friendlyName>nas-a1b2c3</friendlyName>
    <manufacturer>NETGEAR</manufacturer>
    <modelName>ReadyNAS</modelName>
    <modelNumber>RN214</modelNumber>
    <serialNumber>3EA1234500001</serialNumber>
    <UDN>{UDN}</UDN>
    <sharePath>\\\\{HOST}\\SHARE</sharePath>
    <totalSpace>3998614552576</totalSpace>
    <freeSpace>3712499433472</freeSpace>
  </device>
</root>
""".encode()


class Description(BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_response(200)
        self.send_header("Content-Type", 'text/xml; charset="utf-8"')
        self.send_header("Content-Length", str(len(DESCRIPTION)))
        self.end_headers()
        self.wfile.write(DESCRIPTION)

    def log_message(self, *args):
        pass


http = HTTPServer((HOST, 8200), Description)
threading.Thread(target=http.serve_forever, daemon=True).start()
ssdp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
ssdp.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
ssdp.bind((HOST, 1900))
while True:
    data, sender = ssdp.recvfrom(4096)
    lines = data.decode("ascii", "replace").split("\r\n")
    headers = {name.strip().upper(): value.strip() for name, _, value in (line.partition(":") for line in lines[1:])}
    target = headers.get("ST")
    if lines[0].startswith("M-SEARCH") and target in ("ssdp:all", "upnp:rootdevice", DEVICE_TYPE, UDN):
        target = DEVICE_TYPE if target == "ssdp:all" else target
        ssdp.sendto((f"HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\n"
                     f"LOCATION: http://{HOST}:8200/description.xml\r\nSERVER: Linux UPnP/1.0 ReadyNAS/6\r\n"
                     f"ST: {target}\r\nUSN: {UDN}::{target}\r\n\r\n").encode(), sender)
