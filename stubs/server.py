#!/usr/bin/env python3
"""Stand-in for the servers TormeRa talks to, in one process on 127.0.0.1:

  * the TormeRa server, under /tormera/<action> (the `serverUrl` setting points
    here); users, aliases, categories and receiving addresses live in memory
    and are lost at exit.  Mail it "sends" (password reminders, `send`) is
    appended to an outbox file, one JSON object a line.
  * the vendor's licence server, http://data.mideto.example:8080/ldb3/query3
    and /ldb3/query3trial, reached through http_proxy.  It ALWAYS refuses: the
    answer is `1` ("order number not found" / "trial already used").
  * every other web host reached through http_proxy (absolute URIs in the
    request line): files under <www>/<host>/<path> are served where one
    exists, anything else answers 200 with a small page.  CONNECT answers 405.

Start:  python3 stubs/server.py [--port N] [--outbox PATH] [--www DIR]
        --port 0 (the default) takes a free port; the first line printed is
        `listening on 127.0.0.1:PORT`.  Stop with SIGTERM or Ctrl-C.
Python 3 standard library only.
"""
import argparse
import base64
import datetime
import hashlib
import json
import os
import random
import re
import signal
import string
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, unquote_plus, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
DOMAINS = ['tormera.example', 'alias.example']
LICENCE_HOST = 'data.mideto.example'
LICENCE_PATHS = ('/ldb3/query3', '/ldb3/query3trial')
OWN_HOSTS = ('127.0.0.1', 'localhost')
FIELDS = set('user password ordernumber suggest email expired category address name domain target forward '
             'expiration description newcategory newtarget newpassword to subject message filename '
             'attachment'.split())


class Fail(Exception):
    """An answer other than success: code and readable message."""
    def __init__(self, code, message):
        super().__init__(message)
        self.code, self.message = code, message


def need(q, name):
    value = q.get(name, '')
    if value == '':
        raise Fail(3, 'Missing field: ' + name)
    return value


def nul(value):
    return '(null)' if value is None else str(value)


def listing(rows):
    return '\n'.join([str(len(rows))] + rows)


def parse_date(value):
    if not re.fullmatch(r'\d{4}-\d{2}-\d{2}', value):
        raise Fail(8, 'Invalid expiration date')
    try:
        datetime.date.fromisoformat(value)
    except ValueError:
        raise Fail(8, 'Invalid expiration date')
    return value


def expired(alias):
    exp = alias['expiration']
    return 1 if exp is not None and exp < datetime.date.today().isoformat() else 0


def row(a):
    return ','.join([a['address'], a['target'], str(a['forward']), nul(a['expiration']),
                     str(expired(a)), nul(a['category'])])


class Store:
    def __init__(self, outbox):
        self.users = {}
        self.outbox = outbox
        self.lock = threading.RLock()

    def mail(self, **fields):
        with self.lock:
            with open(self.outbox, 'a', encoding='utf-8') as f:
                f.write(json.dumps(fields) + '\n')
                f.flush()

    def owner_of(self, address):
        for u in self.users.values():
            if address.lower() in (k.lower() for k in u['accounts']):
                return u
        return None

    def signed(self, q):
        u = self.users.get(q.get('user', ''))
        if u is None or q.get('password', '') != u['password']:
            raise Fail(2, 'Invalid user name or password')
        return u

    def alias_of(self, u, address):
        if address not in u['accounts']:
            raise Fail(4, 'Unknown address: ' + address)
        return u['accounts'][address]

    def set_fields(self, u, a, q, create):
        """Apply target, forward, expiration, category, description from q."""
        if create or 'target' in q:
            target = q.get('target', '') or u['targets'][0]
            if target not in u['targets']:
                raise Fail(8, 'Unknown receiving address')
            a['target'] = target
        if create or 'forward' in q:
            a['forward'] = 1 if q.get('forward', '0').strip().lower() in ('1', 'true') else 0
        exp = q.get('expiration', '')
        a['expiration'] = parse_date(exp) if exp else None
        if create or 'category' in q:
            cat = q.get('category', '') or None
            if cat is not None and cat not in u['categories']:
                u['categories'].append(cat)
            a['category'] = cat
        if create or 'description' in q:
            a['description'] = q.get('description', '') or None

    # ---------------------------------------------------------------- actions
    def ordernumberUsed(self, q):
        on = q.get('ordernumber', '')
        if on and any(u['ordernumber'] == on for u in self.users.values()):
            return 'Order number in use'
        raise Fail(5, 'Order number not found')

    def userExists(self, q):
        if need(q, 'user') in self.users:
            raise Fail(5, 'User exists')
        return 'User name available'

    def userAdd(self, q):
        name, pw, email = need(q, 'user'), need(q, 'password'), need(q, 'email')
        if name in self.users:
            raise Fail(6, 'User name already taken')
        self.users[name] = {'name': name, 'password': pw, 'ordernumber': q.get('ordernumber', ''),
                            'targets': [email], 'categories': [], 'accounts': {}}
        return 'User added'

    def userLogin(self, q):
        u = self.users.get(q.get('user', ''))
        if u is None or q.get('password', '') != u['password']:
            raise Fail(5, 'Invalid user name or password')
        return 'Login OK'

    def remindUser(self, q):
        email = need(q, 'email')
        for u in self.users.values():
            if u['targets'][0].lower() == email.lower():
                temp = ''.join(random.choice(string.ascii_lowercase + string.digits) for _ in range(8))
                u['password'] = hashlib.md5(temp.encode()).hexdigest()
                self.mail(**{'from': 'noreply@tormera.example', 'to': u['targets'][0],
                             'subject': 'TormeRa password reminder',
                             'message': 'User name: %s\nTemporary password: %s' % (u['name'], temp),
                             'filename': None, 'attachment_size': 0})
                return 'Reminder sent'
        raise Fail(7, 'No account uses the e-mail address ' + email)

    def userDetails(self, q):
        u = self.signed(q)
        return '\n'.join([u['name'], u['targets'][0], u['ordernumber']])

    def updateLicense(self, q):
        u = self.signed(q)
        u['ordernumber'] = need(q, 'ordernumber')
        return 'License updated'

    def addressList(self, q):
        u = self.signed(q)
        return listing([row(u['accounts'][k]) for k in sorted(u['accounts'])])

    def addressSearch(self, q):
        u = self.signed(q)
        rows = [u['accounts'][k] for k in sorted(u['accounts'])]
        if q.get('expired', '') != '':
            rows = [a for a in rows if str(expired(a)) == q['expired'].strip()]
        if q.get('category', '') != '':
            rows = [a for a in rows if a['category'] == q['category']]
        return listing([row(a) for a in rows])

    def addressDetails(self, q):
        u = self.signed(q)
        a = self.alias_of(u, need(q, 'address'))
        return '\n'.join([a['address'], a['target'], str(a['forward']), nul(a['expiration']),
                          str(expired(a)), nul(a['category']), a['date_last_sent'] or '0000-00-00',
                          a['date_last_received'] or '0000-00-00', nul(a['description'])])

    def addressCreate(self, q):
        u = self.signed(q)
        name, domain = need(q, 'name'), need(q, 'domain')
        if domain not in DOMAINS:
            raise Fail(8, 'Unknown domain')
        if re.search(r'[@,\s]', name):
            raise Fail(8, 'Invalid address name')
        address = name + '@' + domain
        if self.owner_of(address):
            raise Fail(6, 'Address already taken')
        a = {'address': address, 'date_last_sent': None, 'date_last_received': None}
        self.set_fields(u, a, q, True)
        u['accounts'][address] = a
        return 'Address created'

    def addressModify(self, q):
        u = self.signed(q)
        a = dict(self.alias_of(u, need(q, 'address')))
        self.set_fields(u, a, q, False)
        u['accounts'][a['address']] = a
        return 'Address modified'

    def categoryList(self, q):
        return listing(list(self.signed(q)['categories']))

    def targetList(self, q):
        return listing(list(self.signed(q)['targets']))

    def domainList(self, q):
        self.signed(q)
        return ','.join(DOMAINS)

    def update_list(self, items, old, new, what):
        """Add (old empty), rename in place (both given) or remove (new empty)."""
        if not old and not new:
            raise Fail(3, 'Missing field: new' + what)
        if not old:
            if new not in items:
                items.append(new)
            return
        if old not in items:
            raise Fail(8, 'Unknown ' + ('category' if what == 'category' else 'receiving address'))
        i = items.index(old)
        if new:
            items[i] = new
            items[:] = [x for j, x in enumerate(items) if x != new or j == i]
        else:
            del items[i]

    def categoryUpdate(self, q):
        u = self.signed(q)
        old, new = q.get('category', ''), q.get('newcategory', '')
        self.update_list(u['categories'], old, new, 'category')
        for a in u['accounts'].values():
            if old and a['category'] == old:
                a['category'] = new or None
        return 'Categories updated'

    def targetUpdate(self, q):
        u = self.signed(q)
        old, new = q.get('target', ''), q.get('newtarget', '')
        if old and not new and u['targets'] and u['targets'][0] == old:
            raise Fail(8, 'Cannot remove the primary address')
        self.update_list(u['targets'], old, new, 'target')
        for a in u['accounts'].values():
            if old and a['target'] == old:
                a['target'] = new or u['targets'][0]
        return 'Receiving addresses updated'

    def userModify(self, q):
        u = self.signed(q)
        email, newpw = q.get('email', ''), q.get('newpassword', '')
        if not email and not newpw:
            raise Fail(3, 'Missing field: email or newpassword')
        if email:
            old = u['targets'][0]
            u['targets'] = [email] + [t for t in u['targets'][1:] if t != email]
            for a in u['accounts'].values():
                if a['target'] == old:
                    a['target'] = email
        if newpw:
            u['password'] = newpw
        return 'User modified'

    def send(self, q):
        u = self.signed(q)
        frm, to = need(q, 'address'), need(q, 'to')
        if 'message' not in q:
            raise Fail(3, 'Missing field: message')
        a = self.alias_of(u, frm)
        att = q.get('attachment', '')
        size = len(base64.b64decode(re.sub(r'[^A-Za-z0-9+/=]', '', att))) if att else 0
        self.mail(**{'from': frm, 'to': to, 'subject': q.get('subject', ''), 'message': q['message'],
                     'filename': q.get('filename') or None, 'attachment_size': size})
        a['date_last_sent'] = datetime.datetime.now().strftime('%Y-%m-%d %H:%M:%S')
        return 'Message sent'

    ACTIONS = ('ordernumberUsed userExists userAdd userLogin remindUser userDetails updateLicense '
               'addressList addressSearch addressDetails addressCreate addressModify categoryList '
               'targetList domainList categoryUpdate targetUpdate userModify send').split()

    def answer(self, action, q):
        if action not in self.ACTIONS:
            return '9,Unknown action: ' + action
        try:
            with self.lock:
                return '1,' + getattr(self, action)(q)
        except Fail as e:
            return '%d,%s' % (e.code, e.message)


def parse_fields(text, decode):
    """Split at '&' and each part at its first '=', and decode each with decode.
    Query values come in raw: Mono's WebClient puts them in as they are (the Uri
    escapes only spaces and the like, so '+' is a plain '+'), so they are decoded
    with unquote (%XX only), and a part that does not start with a new known field
    belongs to the value before it ('&' inside a value).  send's body is
    form-encoded and is decoded with unquote_plus."""
    fields, last = {}, None
    for part in text.split('&'):
        key, eq, value = part.partition('=')
        key = decode(key)
        if eq and key in FIELDS and key not in fields:
            fields[key], last = decode(value), key
        elif last is not None:
            fields[last] += '&' + decode(part)
        elif key:
            fields[key] = decode(value)
    return fields


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'
    server_version = 'TormeRaStub/1.0'

    def log_message(self, *args):
        pass

    def reply(self, code, body, ctype='text/plain; charset=utf-8'):
        if isinstance(body, str):
            body = body.encode('utf-8')
        self.send_response(code)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        self.send_header('Connection', 'close')
        self.end_headers()
        if self.command != 'HEAD':
            self.wfile.write(body)
        self.close_connection = True

    def read_body(self):
        if 'chunked' in self.headers.get('Transfer-Encoding', '').lower():
            data = b''
            while True:
                n = int(self.rfile.readline().split(b';')[0].strip() or b'0', 16)
                if n == 0:
                    while self.rfile.readline().strip():
                        pass
                    return data
                data += self.rfile.read(n)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get('Content-Length') or 0))

    def do_CONNECT(self):
        self.reply(405, 'CONNECT is not supported\n')

    def do_GET(self):
        self.route(b'')

    def do_HEAD(self):
        self.route(b'')

    def do_POST(self):
        self.route(self.read_body())

    def route(self, body):
        u = urlsplit(self.path)
        absolute = bool(u.scheme and u.netloc)
        if absolute:
            host = (u.hostname or '').lower()
        else:
            host = urlsplit('//' + self.headers.get('Host', '127.0.0.1')).hostname or '127.0.0.1'
            u = urlsplit(self.path if self.path.startswith('/') else '/' + self.path)
        path = u.path or '/'
        if host == LICENCE_HOST and path in LICENCE_PATHS:
            return self.reply(200, '1')
        if path.startswith('/tormera/') and (not absolute or host in OWN_HOSTS):
            action = path[len('/tormera/'):]
            if action == 'send' and self.command == 'POST':
                q = parse_fields(body.decode('utf-8', 'replace'), unquote_plus)
            else:
                q = parse_fields(u.query, unquote)
            return self.reply(200, self.server.store.answer(action, q))
        self.serve_web(host, path)

    def serve_web(self, host, path):
        rel = unquote(path).lstrip('/')
        if rel == '' or rel.endswith('/'):
            rel += 'index.html'
        root = os.path.realpath(os.path.join(self.server.www, host))
        full = os.path.realpath(os.path.join(root, rel))
        if full.startswith(root + os.sep) and os.path.isfile(full):
            with open(full, 'rb') as f:
                data = f.read()
            html = full.lower().endswith(('.html', '.htm'))
            return self.reply(200, data, 'text/html; charset=utf-8' if html else 'text/plain; charset=utf-8')
        self.reply(200, '<html><body>ok</body></html>', 'text/html; charset=utf-8')


def main():
    p = argparse.ArgumentParser(description='TormeRa server, licence server and web stand-in')
    p.add_argument('--port', type=int, default=0)
    p.add_argument('--outbox', default=os.path.join(HERE, 'outbox.jsonl'))
    p.add_argument('--www', default=os.path.join(HERE, 'www'))
    args = p.parse_args()

    server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    server.daemon_threads = True
    server.store = Store(os.path.abspath(args.outbox))
    server.www = os.path.abspath(args.www)
    for sig in (signal.SIGTERM, signal.SIGINT):
        signal.signal(sig, lambda *a: sys.exit(0))
    print('listening on 127.0.0.1:%d' % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except SystemExit:
        pass
    finally:
        server.server_close()


if __name__ == '__main__':
    main()
