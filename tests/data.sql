-- The tests' data, loaded before each test. Shop 1: this month's carry-forward (document 1), a decrease this month (2),
-- an increase last month (3), an increase not approved (4); shop 2: a carry-forward (5); counts of last month (6, 7).
delete from docdetail;
delete from document;
delete from materials;
delete from unitlarge;
delete from staffs;
insert into staffs values (1, 'S01', 'Anna', 'Lee'), (2, 'S02', 'Ben', 'Kim');
insert into unitlarge values (1, 'Box', 12), (2, 'Kg', 1000);
insert into materials values (1, 'M01', 'Milk', 10, 1), (2, 'M02', 'Sugar', 20, 2), (3, 'M03', 'Tea', 10, 1);
insert into document (DocumentID, ShopID, DocumentTypeID, DocumentDate, DocumentStatus, Remark, InputBy, ApproveBy, ApproveDate) values
    (1, 1, 10, date_format(curdate(), '%Y-%m-01'), 2, null, 1, 1, now()),
    (2, 1, 59, curdate(), 2, null, 1, 1, now()),
    (3, 1, 58, date_format(curdate(), '%Y-%m-01') - interval 1 day, 2, null, 1, 1, now()),
    (4, 1, 58, curdate(), 1, null, 1, null, null),
    (5, 2, 10, date_format(curdate(), '%Y-%m-01'), 2, null, 1, 1, now()),
    (6, 1, 57, date_format(curdate(), '%Y-%m-01') - interval 1 month, 2, 'Month end', 1, 2, now()),
    (7, 2, 57, date_format(curdate(), '%Y-%m-01') - interval 1 month, 2, null, 1, 2, now());
insert into docdetail values (1, 1, 1, 2, 0, 1), (1, 1, 2, 3, 0, 2), (1, 1, 3, 1, 0, 1), (2, 1, 1, 0.5, 0, 1), (3, 1, 2, 1, 0, 2),
    (4, 1, 3, 1, 0, 1), (5, 2, 1, 5, 0, 1), (6, 1, 1, 2, 2.5, 1);
